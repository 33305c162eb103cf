/*
 * Edits one customer invoice (cfacture) on top of a single-object base view model that loads and
 * saves the header through the unit of work, while the invoice lines are written directly to
 * detcfactures in short-lived departmentContext instances, often by raw SQL inside a transaction.
 * The header is mirrored into bindable My* properties whose setters write straight back into
 * Entity; OnEntityChanged fills them after each load and compares mode, site and client with the
 * ancien* snapshot to decide whether the lines must be repriced. Each line-writing method ends by
 * calling remplirgriddet to rebuild the grid, myrefresh to reload the header, or both, and
 * myrefresh takes a fresh snapshot first so its own reload triggers no repricing. Defaults for a
 * new line come from getproduitbyid, which weighs client, product, promotion, tarif and past-sale
 * discounts in a fixed order, and addrowdet then enforces stock and discount ceilings before
 * inserting.
 */
using System.ComponentModel;
using System;
using System.Linq;
using Galvalia.Model;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Syncfusion.Windows.Shared;
using System.Collections.ObjectModel;
using DocumentFormat.OpenXml.Office2013.Excel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class cfactureViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.cfacture, long, IdepartmentContextUnitOfWork>
    {
        
        /// <summary>
        /// The first OnLoaded call only sets this and returns; each later OnLoaded, for example
        /// when the view is shown again, renavigates the detail frame with the current document
        /// values.
        /// </summary>
        bool _isloaded;
        /// <summary>
        /// Client id as it was at the last OnEntityChanged or just before the last myrefresh
        /// reload. OnEntityChanged compares it with Myclientid to decide whether recalcultarif must
        /// reprice the lines, and recalcultarif reads it to learn the previous client's tarif. Zero
        /// means no snapshot yet, which suppresses that repricing.
        /// </summary>
        long ancienclientid = 0;
        /// <summary>
        /// Mode id snapshot, kept in step with ancienclientid. When it is positive and differs from
        /// Mymodeid, OnEntityChanged calls recalculdet, which repeats the same test itself before
        /// rewriting any tax column.
        /// </summary>
        int ancienmodeid = 0;
        /// <summary>
        /// Site id snapshot. Besides triggering recalculsite in OnEntityChanged, it is compared
        /// with Mysiteid in SaveCore to refuse a site change on an invoice that has a cblid or
        /// cticketid.
        /// </summary>
        int anciensiteid;
        /// <summary>
        /// Frame passed in through LoadFram. When saisiegridrow is off, EditOrder(0) shows the
        /// detail view inside it and does nothing while it is still null.
        /// </summary>
        System.Windows.Controls.Frame myfram;
        /// <summary>
        /// Evaluated once when the view model is built, from the user's updateclient right;
        /// OnEntityChanged uses it as one of the conditions that lock the client on a saved invoice
        /// with quantities.
        /// </summary>
        bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
        System.Nullable<long> _Myproduitid;
        public WindowState WindowState { get; set; }
        /// <summary>
        /// myrefreshTab resets this to 0 and raises the change so the bound tab control goes back
        /// to its first tab.
        /// </summary>
        public int SelectedIndex { get; set; }
        [Command]public void Print(){}


        /// <summary>
        /// Backing field that the Isedit getter overwrites from IsNew on every read.
        /// </summary>
        bool _Isedit;

        /// <summary>
        /// Shared between VerifPromo, which sets it when a promotion supplies the discount, and
        /// getproduitbyid, which reads it to skip the tarif rules and clears it in its finally
        /// block so a promo never carries over to the next product lookup.
        /// </summary>
        bool iscurentpromo;

        /// <summary>
        /// Builds the instance through ViewModelSource so the POCO proxy adds the generated
        /// commands for the [Command] methods; CreateDocument opens new and neighbouring invoices
        /// through this factory.
        /// </summary>
        public static cfactureViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new cfactureViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// Falls back to the shared unit-of-work factory when none is given and hands the base the
        /// cfactures repository selector and the cfacturenumero selector. Display flags come from
        /// global settings: Showmargeht needs showmarge and either the Admin login or the
        /// showmargeht right, while Showmargettc needs showmarge and the showmargettc right with no
        /// exception for Admin.
        /// </summary>
        public cfactureViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre=null, string docid = null) :
            base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, x => x.cfacturenumero)
        {                            
            OnParameterChanged(parametre);
            this.Docid = docid;
            // True whenever a second row height above zero is configured.
            Mywidhrow2 = mydbinit.heightrow2 > 0;
            Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login == "Admin" || mydbinit.CurrentUserdroit.showmargeht);
            this.RaisePropertyChanged(vm => vm.Showmargeht);
            Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
            this.RaisePropertyChanged(vm => vm.Showmargettc);
            Showimporttk = mydbinit.showimporttk;
            this.RaisePropertyChanged(vm => vm.Showimporttk);
        }
        /// <summary>
        /// Reloads the header by key after passing it through OnEntitySaved; unlike myrefresh it
        /// takes no ancien* snapshot first and does not re-read the client's solde and echeance.
        /// Any failure is swallowed and leaves the current values.
        /// </summary>
        public void reload()
        {
            try
            {
                OnEntitySaved(Entity.cfactureid, Entity, false);
                LoadEntityByKey(Entity.cfactureid);
            }
            catch (Exception ex) { }
        }
        public Galvalia.Model.produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Opens historiqueproduitView for one product, passing the invoice id, typeid 3, the
        /// product id, this invoice's client and a title built from the product label. It returns
        /// silently when no id is given or the id is not in LookUpproduits, so products outside
        /// that cached list cannot be shown.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {

                if (prid==null) return;
                var prodd= LookUpproduits.Where(x=>x.produitid==prid).FirstOrDefault();
                if (prodd== null) return;
                                
                Galvalia.Views.historiqueproduitView myview = new Galvalia.Views.historiqueproduitView();
                Dictionary<string, object> sp = new Dictionary<string, object>();
                sp.Add("documentid", this.Entity.cfactureid);
                sp.Add("typeid", 3); //Vente
                sp.Add("Mytitle", "Historique Vente : " + prodd.produitlibelle);
                sp.Add("prodid", prid);
                sp.Add("clientid", this.Myclientid);
                myview.getparams(sp);
                myview.ShowDialog();
                
            }
            catch (Exception ex) { }
        }

        public bool Showmodestock { get; set; }
        /// <summary>
        /// Computed in OnEntityChanged: the stock mode is locked on a saved invoice whose totalqte
        /// is positive.
        /// </summary>
        public bool Nochangemodestock { get; set; }
        public bool Showimporttk { get; set; }
        public bool Showmargeht { get; set; }
        public bool Showmargettc { get; set; }
        public bool Mywidhrow2 { get; set; }

        /// <summary>
        /// Starts true; OnEntityChanged replaces it with typeimpressionid &gt; 0 from the global
        /// settings.
        /// </summary>
        bool _Showtypeimpression = true;
        public bool Showtypeimpression { get { return _Showtypeimpression; }
            set {
                _Showtypeimpression = value;
                this.RaisePropertyChanged(vm => vm.Showtypeimpression);
            }
        }
        /// <summary>
        /// Starts true; OnEntityChanged replaces it with typefactureid &gt; 0 from the global
        /// settings.
        /// </summary>
        bool _Showtypefacture = true;
        public bool Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            }
        }
        /// <summary>
        /// Computed in OnEntityChanged. On a saved invoice the client is locked when acompte is
        /// positive, or when totalqte is positive and either the user lacks the updateclient right
        /// or the invoice has a cblid, cticketid or ccommandeid.
        /// </summary>
        public bool Nochangeclient { get; set; }
        /// <summary>
        /// Shows importticketView in a new window opened modal and maximized, giving it the invoice
        /// id, client, date and the window itself. When that window closes, myrefreshTab reloads
        /// the header, returns to the first tab and rebuilds the lines; errors appear in a message
        /// box.
        /// </summary>
        [Command]
        public void Importer(object obj)
        {
            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("cfacture", Entity.cfactureid);
                Window rr = new Window();
                Galvalia.Views.importticketView _cfactView = new Galvalia.Views.importticketView(Entity.cfactureid,Entity.clientid,Entity.cfacturedate,rr);
                rr.Content=_cfactView;
                rr.WindowState = WindowState.Maximized;
                rr.Title="Import Tickets sur Facture N° " + Entity.cfacturenumero.ToString();
                rr.Closed += (sender, e) =>
                {
                    this.myrefreshTab();
                };
                rr.ShowDialog();
             
                
                return;
            }
            catch (Exception ex) { DXMessageBox.Show("Erreur", ex.Message); }
        }

        /// <summary>
        /// Does nothing when isdbcompta is set or when the invoice has a cblid. Otherwise it opens
        /// clonageView maximized and modal for this invoice, and myrefreshTab reloads everything
        /// once it closes.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                if (mydbinit.isdbcompta)
                    return;
                if (Entity.cblid.HasValue)
                    return;
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("cfacture", Entity.cfactureid);
                clonageView _cfactView = new clonageView(param);
                _cfactView.WindowState = WindowState.Maximized;
                _cfactView.Closed += (sender, e) =>
                {
                    this.myrefreshTab();
                };
                _cfactView.ShowDialog();
            }
            catch (Exception ex) { DXMessageBox.Show("Erreur", ex.Message); }
        }
        /// <summary>
        /// Close handler shared by the email window and the transfer window; it reloads only the
        /// header, not the line grid, and swallows any error.
        /// </summary>
        private void Rr_Closed(object? sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the masteremail window with its own masteremailViewModel, preloaded with the
        /// invoice id, a title and subject built from the invoice number, typeid 3 and the client.
        /// The header reloads through Rr_Closed when the window closes.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                var mywind = new masteremail();
                var vm = new masteremailViewModel(mywind);
                Dictionary<string, object> finditem = new Dictionary<string, object>();
                finditem.Add("documentid", Entity.cfactureid);
                finditem.Add("Mytitle", "Envoi Email Facture Client N° : " + Entity.cfacturenumero.ToString());
                finditem.Add("typeid", 3);
                finditem.Add("Myobjet", "Facture N° : " + Entity.cfacturenumero.ToString());
                finditem.Add("clientid", Entity.clientid);
                vm.getparams(finditem);
                mywind.DataContext = vm;
                mywind.Closed += Rr_Closed;
                mywind.ShowDialog();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }


        /// <summary>
        /// Renavigates the detail frame to detailventeView with the document context plus the id of
        /// the product just saved. Does nothing for a null product; unlike OnLoaded it sends no
        /// tarifid, and errors are swallowed.
        /// </summary>
        public void RefreshProduct(produit? produitenregistre)
        {
            try
            {
                if (produitenregistre == null)
                    return;
                var nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                Dictionary<string, object> sp = new Dictionary<string, object>();
                sp.Add("typeid", 3);
                sp.Add("documentid", this.Entity.cfactureid);
                sp.Add("clientid", this.Entity.clientid);
                sp.Add("date", this.Entity.cfacturedate);
                sp.Add("siteid", this.Entity.siteid);
                // Selectedmode may be null or still hold the previous mode after the header
                // changed, so in that case the mode matching Entity.modepieceid is read from the
                // shared context; the detail view thus receives the header's current mode.
                modepiece? md=Selectedmode;
                if (md == null || md.modepieceid != Entity.modepieceid)
                {
                    md = mydbinit.mycontext.modepieces.Where(x=>x.modepieceid==Entity.modepieceid).FirstOrDefault();
                }
                sp.Add("Mymode", md);
                // Only invoices with a cblid pass that key; the others omit it entirely rather
                // than passing null.
                if (this.Entity.cblid.HasValue)
                    sp.Add("cblid", this.Entity.cblid);
                sp.Add("produitid", produitenregistre.produitid);                
                nav.Navigate("detailventeView", sp, this);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The first load only sets _isloaded; each later load rebuilds the detail frame with the
        /// current values. It reads Selectedclient.tarifid, so with no client selected the
        /// swallowed exception ends the method before navigating.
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
                var nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                Dictionary<string, object> sp = new Dictionary<string, object>();
                sp.Add("typeid", 3);
                sp.Add("documentid", this.Entity.cfactureid);
                sp.Add("clientid", this.Entity.clientid);
                sp.Add("date", this.Entity.cfacturedate);
                sp.Add("siteid", this.Entity.siteid);
                sp.Add("tarifid", this.Selectedclient.tarifid);
                modepiece? md = Selectedmode;
                if (md == null || md.modepieceid != Entity.modepieceid)
                {
                    md = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                }
                sp.Add("Mymode", md);
                if (this.Entity.cblid.HasValue)
                    sp.Add("cblid", this.Entity.cblid);
                nav.Navigate("detailventeView", sp, this);
            }
            catch (Exception ex) { }
        }

        protected override void OnParameterChanged(object parameter)
        {
            
            base.OnParameterChanged(parameter);
        }
        public bool Showsite {get;set;}
        
        /// <summary>
        /// Full reset after an outside window changed this invoice: selects the first tab, reloads
        /// the header, then clears Loadeddetail so EditOrder(0) rebuilds the line view instead of
        /// keeping the old one. The order matters, because EditOrder skips the rebuild while
        /// Loadeddetail is still true.
        /// </summary>
        public void myrefreshTab()
        {
            try
            {
                this.SelectedIndex = 0;
                this.RaisePropertyChanged(x => x.SelectedIndex);
                this.myrefresh();
                Loadeddetail = false;
                EditOrder(0);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Reloads the header from the database and refreshes the client's solde and echeance. The
        /// ancien* snapshot is taken before the reload so the OnEntityChanged that follows sees no
        /// change in mode, site or client and does not reprice the lines again. New invoices are
        /// skipped since they have no key to reload.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                if(IsNew()) return;
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;
                OnEntitySaved(Entity.cfactureid, Entity, false);
                LoadEntityByKey(Entity.cfactureid);
                if (Myclientid > 0)
                {
                    // The client row is re-read untracked, so values changed by the line
                    // operations just run are picked up.
                    var myclt = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                    if (myclt != null)
                    {
                        MySolde = myclt.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        MyEcheance = myclt.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Moves every line of this invoice to the header's current site with one SQL update in a
        /// separate context and transaction; prices and taxes are left as they were. A failed
        /// update is rolled back without a message, and the header reloads in both cases.
        /// </summary>
        public void recalculsite()
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        db.Database.ExecuteSqlRaw("update detcfactures set siteid={0} where cfactureid={1}", Mysiteid, this.Entity.cfactureid);
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                myrefresh();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        string labelavoir = "";
        /// <summary>
        /// Set in OnEntityChanged from docavoirnumero; empty on a new invoice or when no avoir
        /// number is stored.
        /// </summary>
        public string LabelAvoir
        {
            get { return labelavoir; }
            set
            {
                labelavoir = value;
                this.RaisePropertyChanged(vm => vm.LabelAvoir);
            }
        }
        bool _Mystate = true;
        /// <summary>
        /// Set in OnEntityChanged to IsNew(), so it is true only while the invoice has not been
        /// saved.
        /// </summary>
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
        /// Current product id of the line being entered; getproduitbyid and setproduitbycode set
        /// it, and the setter raises a change only when the value really differs.
        /// </summary>
        public System.Nullable<long> Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value) return;
                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so what the setter stores is
        /// replaced at the next read; the setter only serves to raise the change.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = !IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value) return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }
        /// <summary>
        /// Returns qtestock plus qtestock2 of the stock row for a product at the current site, or 0
        /// when there is no row or the query fails. When id2 is given only rows with that
        /// produit2id qualify; if several rows match, the first one the database returns is used.
        /// Example: qtestock 8 and qtestock2 2 give 10.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {               
                var stk = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid &&(id2!=null? x.produit2id==(long)id2:true)).FirstOrDefault();
                if (stk!=null) return stk.qtestock+stk.qtestock2;
            }
            catch (Exception ex) { }
            return 0;
        }
        /// <summary>
        /// Discount from the client's tarifclientdets by the product's grouping. A row for the
        /// client and the product's sousfamilleid wins; failing that, a row for the client and its
        /// familleid; with neither, or on error, the result is 0. getproduitbyid uses it when
        /// modemultitarif is 2.
        /// </summary>
        private decimal getremisebyfamille (produitsview prr)
        {
            try
            {
                var rem = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid ).FirstOrDefault();
                if (rem != null)
                {
                    return rem.remise;
                }
                rem = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
                if (rem != null)
                {
                    return rem.remise;
                }
            }
            catch (Exception ex) { }
            return 0;
        }


        /// <summary>
        /// Quantity-break discount from tarifproduitdets. It first looks for a tier whose qte1 to
        /// qte2 range contains the quantity; if none does, it takes the tier with the largest qte1
        /// not above the quantity, so quantities past the last range keep that range's discount.
        /// Example: tiers 1–9 at 5% and 10–49 at 10%; quantity 60 fits no range, falls back to the
        /// 10–49 tier and gets 10%. Null product, no tier or an error give 0.
        /// </summary>
        private decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte)
        {
            try
            {
                if (SelectedProduct == null)
                    return 0;
                var vt = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && Myqte>=x.qte1 && Myqte<=x.qte2).FirstOrDefault();
                if (vt!=null)
                {
                    return vt.remise;
                }
                else
                {
                    vt = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && Myqte >= x.qte1).OrderByDescending(x=>x.qte1).FirstOrDefault();
                    if (vt != null)
                    {
                        return vt.remise;
                    }
                }
            }
            catch (Exception ex) { }
            return 0;
        }


        /// <summary>
        /// Returns the promotional discount percentage for a product, or 0, and sets iscurentpromo
        /// when it finds one. A discount on the product itself wins when promoactif is set,
        /// remiseduau is positive and today lies within its optional start and end dates. Otherwise
        /// active promo codes are scanned: a public code applies to every product, and a restricted
        /// one applies when a detail row with modeid 0 names the product's groupeid, familleid or
        /// sousfamilleid. The first matching code ends the scan.
        /// </summary>
        private decimal VerifPromo(produitsview SelectedProduct)
        {
            decimal Myqte = 0;
            try
            {
                if(SelectedProduct==null)
                    return 0;
                if(SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau>0
                    && (SelectedProduct.datedebutremise==null || SelectedProduct.datedebutremise<=DateTime.Now) && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    Myqte= SelectedProduct.remiseduau;
                    iscurentpromo=true;
                    return Myqte;
                }
                // A null start or end date leaves the promotion open on that side; the list is
                // loaded in full before the loop.
                var promo = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif && x.remiseduau > 0 && (x.datedebut==null || x.datedebut <= DateTime.Now)
                            && ( x.datefin==null || x.datefin >= DateTime.Now)).ToList();
                foreach (codepromo pp in promo)
                {
                    if (pp.promopublic)
                    {
                        Myqte = pp.remiseduau;
                        iscurentpromo=true;
                        break;
                    }
                    // This stays a query; each of the tests below sends its own lookup to the
                    // database, in the order groupeid, familleid, sousfamilleid.
                    var detailspromo = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid==0);
                    // The groupeid test runs only when the product has one; familleid and
                    // sousfamilleid are always tested.
                    if (SelectedProduct.groupeid!=null)
                    {
                        if(detailspromo.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault()!=null)
                        {
                            Myqte = pp.remiseduau;
                            iscurentpromo = true;
                            break;
                        }
                    }
                    if (detailspromo.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null)
                    {
                        Myqte = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    if (detailspromo.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null)
                    {
                        Myqte = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                }
            }
            catch (Exception ex) { }
            return Myqte;
        }
        /// <summary>
        /// Close handler for the piecedetaille popup: rebuilds the grid from the database, then
        /// reloads the header so both reflect what is now stored.
        /// </summary>
        private void Pdet_Closed(object? sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Opens the piecedetaille popup on an existing grid row with false as its second argument,
        /// the position that getproduitbyid fills with _isadd: true for a new M2 row. A null row is
        /// ignored, and the grid and header reload when the popup closes.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                var pdet = new piecedetaille(vv,false,null,null,this);
                pdet.Closed += new System.EventHandler(Pdet_Closed);
                pdet.ShowDialog();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Close handler for the editmultiple window used when Istaillecouleur is on; it reloads
        /// the header before the grid, the reverse of Pdet_Closed.
        /// </summary>
        private void Me_Closed(object? sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Fills the grid row vv with the defaults for a product chosen for a new line: unit
        /// prices, discount, tax rates, cost, stock and totals for a quantity of 1. An unknown id
        /// clears the row instead. The in modifier only stops vv itself from being reassigned; its
        /// properties are still written, which is how the caller receives the result. Errors are
        /// swallowed and can leave vv partly filled.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if(vv==null)
                    return;
                // Lookup in the cached LookUpproduits list, not in the database; an id that is not
                // in that list counts as unknown.
                var rr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                decimal rem = 0;
                decimal prht = 0;
                decimal prttc = 0;
                System.Nullable<int> myfodecouteach = default(int?);
                bool ftaxe;
                bool ftva;
                decimal tvapart=0, fodpart=0, dcpart=0, htachat=0, ttcachat=0;
                if (rr != null)
                {
                    // With Istaillecouleur on, the editmultiple window takes over line entry for
                    // this product and vv is left untouched; the header and grid reload when it
                    // closes.
                    if (mydbinit.Istaillecouleur)
                    {
                        var fenetremultiple = new editmultiple(Entity.cfacturedate, 3, rr.produitid, Entity.cfactureid, false, false, Mysiteid,null,0,rr);
                        fenetremultiple.Closed += new System.EventHandler(Me_Closed);
                        fenetremultiple.ShowDialog();
                        return;
                    }                
                    // SelectedProduct is later used by addrowdet to find an existing line for the
                    // same product when isregroupeqte merges quantities, and by the ismultitarif
                    // branch below for the second price set.
                    this.SelectedProduct = rr;
                    prht = rr.ht_vente;
                    prttc = rr.ttc_vente;
                    // This starting discount is the client discount plus the product's sale
                    // discount. When promotions are enabled and one matches, VerifPromo's result
                    // replaces it, so a promo discount is never added to the client discount.
                    rem = Selectedclient.remise + rr.remise_vente;

                    // A positive promo discount replaces the starting discount and marks the line
                    // as a promo; addrowdet and editrowdet then skip the discount ceilings for it.
                    if (mydbinit.ispromotion)
                    {
                        var promorem = VerifPromo(rr);
                        if (promorem > 0)
                        {
                            rem = promorem;
                            vv.ispromo = true;
                        }
                    }
                    // The tarif rules run only when no promotion applied and the starting discount
                    // is zero or less, so any client or product discount blocks them all. Only the
                    // first enabled rule runs, in this order: modemultitarif 2, modemultitarif 1,
                    // ismultitarif, remisebyinterval, isdernierprixclt.
                    if (!iscurentpromo && rem<=0)
                    {
                        if (mydbinit.modemultitarif == 2)
                            rem = getremisebyfamille(rr);
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // With a tarifid on the client, the produittarifs row for that tarif
                            // and product supplies HT, TTC and discount; without one, a
                            // tarifclientdets row for this client and product does. When no row is
                            // found the catalogue prices stay and the discount stays zero or
                            // below.
                            var tarifid = Selectedclient.tarifid;
                            if (tarifid != null)
                            {
                                var tr = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (tr != null)
                                {
                                    prht = tr.ht;
                                    rem = tr.remise;
                                    prttc = tr.ttc;
                                }
                            }
                            else
                            {
                                var trcl = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (trcl != null)
                                {
                                    prht = trcl.ht;
                                    rem = trcl.remise;
                                    prttc = trcl.ttc;
                                }
                            }
                        }
                        else if (mydbinit.ismultitarif)
                        {
                            var tarifid = Selectedclient.tarifid;
                            // Any tarifid above 1 switches to the product's second price set, and
                            // the discount becomes the client discount plus remise_vente2; a null
                            // tarifid or tarifid 1 keeps the first set.
                            if (tarifid != null && tarifid > 1)
                            {
                                prht = SelectedProduct.ht_vente2;
                                prttc = SelectedProduct.ttc_vente2;
                                rem = Selectedclient.remise + SelectedProduct.remise_vente2;
                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // The interval lookup uses quantity 1, the quantity the row starts
                            // with.
                            rem = Verifremisebyinterval(rr,1);
                        }
                        else if (mydbinit.isdernierprixclt)
                        {
                            // Looks at the client's most recent sale of this product in document
                            // modes 2 or 4. Fully discounted lines (remise 100) are ignored. It
                            // filters on the product id being looked up.
                            var lldcltbyid = mycontext.vdetventeachats.Where(x => x.produitid == id&& x.cltid==this.Myclientid && x.remise<100 && (x.modedocid==2 || x.modedocid==4)).OrderByDescending(x => x.datedocument).FirstOrDefault();
                            if (lldcltbyid != null)
                            {
                                // The unit price is recovered from the past line's totals: totalht
                                // 250 over qte 10 gives 25. A zero quantity yields 0, which keeps
                                // the catalogue price and discount. The TTC is rebuilt from the
                                // new HT with the product's vente rates: 25 with dcvente 1,
                                // fodecvente 1 and tvavente 19 gives 25 × 1.02 × 1.19 = 30.345.
                                var mpx = lldcltbyid.qte > 0 ? lldcltbyid.totalht / lldcltbyid.qte : 0;                                
                                var ppremise = lldcltbyid.remise;
                                if (mpx > 0)
                                {
                                    prht = mpx;
                                    rem = ppremise;
                                    prttc = prht * (1 + (rr.fodecvente + rr.dcvente) / 100) * (1 + rr.tvavente / 100);
                                }
                            }
                        }
                    }                    
                    if (!(mydbinit.Istaillecouleur))
                    {
                        // Reads qtestock alone at the current site; getstockbyid further down
                        // overwrites vv.qtestock with qtestock plus qtestock2.
                        var stk = mycontext.stocks.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.siteid == Mysiteid).FirstOrDefault();
                        if (stk != null)
                        {
                            vv.qtestock = stk.qtestock;
                        }
                    }
                    // The row starts with the product's dcvente, fodecvente and tvavente rates;
                    // the mode flags below may zero some of them.
                    vv.dc=rr.dcvente;
                    vv.fodec = rr.fodecvente;
                    vv.tva = rr.tvavente;
                    // With no mode selected, the mode for Mymodeid is copied property by property
                    // into a new modepiece, so Selectedmode holds a detached copy; if that mode is
                    // not found Selectedmode stays null and no mode rule applies.
                    if (Selectedmode==null)
                    {
                        var mm=mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (mm != null)
                        {
                            modepiece modepiece = new modepiece();
                            foreach (System.Reflection.PropertyInfo prop in modepiece.GetType().GetProperties())
                            {
                                if (prop.CanWrite)
                                {
                                    prop.SetValue(modepiece, prop.GetValue(mm, null), null);
                                }
                            }
                            Selectedmode = modepiece;
                        }
                        else
                        {
                            Selectedmode = null;
                        }
                    }
                    // The mode decides which taxes apply and how the TTC follows from the HT. With
                    // istva and istaxe both set, TTC equals HT and all three rates are zeroed.
                    // With istva alone only dc and fodec apply: HT 100 with dc 1 and fodec 1 gives
                    // 102, TVA zeroed. With istaxe alone only TVA applies: HT 100 at 19% gives
                    // 119, dc and fodec zeroed. With neither, the TTC from the catalogue or tarif
                    // is kept.
                    var istx = Selectedmode != null && Selectedmode.istva;
                    var istaxe = Selectedmode != null && Selectedmode.istaxe;
                    if (istx && istaxe)
                    {
                        prttc = prht;
                        vv.tva = 0;
                        vv.dc = 0;vv.fodec = 0;
                    }
                    else if (istx)
                    {
                        prttc = prht * (1 + (rr.fodecvente + rr.dcvente) / 100); 
                        vv.tva = 0;
                    }
                    else if (istaxe)
                    {
                        prttc = prht * (1 + rr.tvavente / 100);
                        vv.fodec = 0; vv.dc = 0;
                    }                    
                    this.Myproduitid= rr.produitid;
                    vv.produitid = this.Myproduitid;
                    vv.libelle = rr.produitlibelle;
                    vv.code = rr.produitcode;
                    vv.reference = rr.reference;                    
                    vv.prixht = prht;
                    vv.remise = rem;vv.remise2 = 0;
                    vv.prixttc = prttc;                  
                    vv.taxefamilleid = rr.taxefamilleid;
                    // The row starts at quantity 1, so each total equals its unit value before
                    // discount.
                    vv.qte = 1;
                    vv.totalht = prht;
                    // Net HT applies the discount and net TTC adds dc and fodec, then TVA, on top
                    // of it: HT 100 at 10% gives 90, and with dc 1, fodec 1 and TVA 19 the net TTC
                    // is 90 × 1.02 × 1.19 = 109.242. prixttcnet is set to that same total, which
                    // matches the unit value only while the quantity is 1.
                    vv.totalhtnet = prht*(1-rem/100);
                    vv.totalttc = prttc;
                    vv.totalttcnet = (prht * (1 - rem / 100)) * (1 + (vv.dc + vv.fodec) / 100) * (1 + vv.tva / 100);
                    vv.prixttcnet = vv.totalttcnet;
                    // Cost basis: typeproduitid 3 uses cout_revient; other products use dernachat
                    // when positive, else ht_achat less remise_achat. The achat dc and fodec are
                    // added for htachat, and tvaachat on top for ttcachat. Example: ht_achat 50,
                    // remise_achat 10, dcachat plus fodecachat 2 and tvaachat 19 give htachat 45 ×
                    // 1.02 = 45.9 and ttcachat 45.9 × 1.19 = 54.621.
                    htachat = (rr.typeproduitid == 3 ? rr.cout_revient : (rr.dernachat > 0 ? rr.dernachat : rr.ht_achat * (1 - rr.remise_achat / 100))) * (1 + (rr.dcachat + rr.fodecachat) / 100);
                    ttcachat = (rr.typeproduitid == 3 ? rr.cout_revient * (1 + (rr.dcachat + rr.fodecachat) / 100) * (1 + rr.tvaachat / 100) : (rr.dernachat > 0 ? rr.dernachat : rr.ht_achat * (1 - rr.remise_achat / 100)) * (1 + (rr.dcachat + rr.fodecachat) / 100) * (1 + rr.tvaachat / 100));
                    vv.htachat = htachat;
                    vv.ttcachat = ttcachat;
                    vv.qtestock = getstockbyid(rr.produitid);
                    vv.qtestockmin = rr.qtestockmin;
                    // Products whose unitevente is M2 open the piecedetaille popup in add mode on
                    // the filled row; the grid and header reload when it closes.
                    if (rr.unitevente == "M2")
                    {
                        var pdet = new piecedetaille(vv, _isadd: true, null, null,this);
                        pdet.Closed += new System.EventHandler(Pdet_Closed);
                        pdet.ShowDialog();                        
                    }
                }else
                {
                    // Unknown product: every field of the row is reset so nothing from a
                    // previously chosen product remains.
                    Myproduitid =null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0; vv.fodec = 0; vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;vv.remise2 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;                   
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;vv.qtestockmin = 0;
                    vv.prixttcnet = vv.totalttcnet;
                }
                return;
            }
            catch (Exception ex) { }
            finally
            {
                // Runs on every exit, including the editmultiple return and any exception, so the
                // promo flag starts false for the next lookup.
                iscurentpromo = false;
            }
        }


        /// <summary>
        /// Resolves typed text to a product in LookUpproduits, ignoring case, by produitcode,
        /// reference or barcode2, or by product id when the text parses as a whole number; the
        /// first match in the cached list, which is ordered by code, wins. Empty text clears
        /// Myproduitid, while text that matches nothing leaves the previous id in place.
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
                bool conversionResult = long.TryParse(code, out long parsedValue);
                var rr = LookUpproduits.FirstOrDefault(x => ((x.produitcode.ToLower() == code.ToLower()) || (x.reference !=null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 !=null && x.barcode2.ToLower() == code.ToLower()) || (conversionResult && x.produitid == parsedValue)));

                if (rr != null)
                {
                    Myproduitid = rr.produitid;
                }
            }
            catch (Exception ex){}
        }

        /// <summary>
        /// Cached products with isvente set, ordered by produitcode and loaded untracked on first
        /// read; remplirproduit replaces the whole list. Product lookups in this class search this
        /// in-memory list, so products added since it was loaded are not found until remplirproduit
        /// runs.
        /// </summary>
        ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;
        public ObservableCollection<Galvalia.Model.produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits==null)
                {
                    _LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x =>x.isvente==true).OrderBy(v=>v.produitcode));
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value) return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// True once the line tab has been built; EditOrder(0) skips rebuilding while it is set,
        /// and myrefreshTab and OnEntityChanged clear it to force a rebuild.
        /// </summary>
        public bool Loadeddetail { get; set; }
        /// <summary>
        /// Set by ViewLoaded; until then EditOrder does nothing unless saisiegridrow is on.
        /// </summary>
        public bool Loadedcommande { get; set; }

        /// <summary>
        /// Deletes invoice lines in a separate context and transaction, then rebuilds the grid and
        /// reloads the header even when the delete failed. With prodidparent above zero, the given
        /// line and every line of that product go. With deletebl, a line that came from a cbl or
        /// ticket removes every invoice line linked to any line of that same cbl, or else that same
        /// ticket. Otherwise only the given line is deleted. Nothing happens when isdbcompta is
        /// set.
        /// </summary>
        public void deleterowdet(long id, long prodidparent=0, bool deletebl = false)
        {
            try
            {
                if (mydbinit.isdbcompta)
                    return;
                List<long> lsls = new List<long>();
                List<long> lstk = new List<long>();
                using (var db = new departmentContext())
                {
                    try
                    {
                        if (deletebl)
                        {
                            // Read before the transaction starts: the line's detcblid, or failing
                            // that its detcticketid, identifies the source document whose line ids
                            // are collected into lsls or lstk.
                            detcfacture rr = db.detcfactures.AsNoTracking().Where(x=>x.cfactureid==Entity.cfactureid && x.detcfactureid==id).FirstOrDefault();
                            if (rr != null)
                            {
                                var cblid = rr.detcblid;
                                if (cblid != null)
                                {
                                    detcbl rr2 = db.detcbls.AsNoTracking().Where(x => x.detcblid == rr.detcblid).FirstOrDefault();
                                    if (rr2 != null)
                                    {
                                        lsls = db.detcbls.AsNoTracking().Where(x => x.cblid == rr2.cblid).Select(x => x.detcblid).ToList() ;
                                    }
                                }
                                else
                                {
                                    cblid = rr.detcticketid;
                                    if (cblid != null)
                                    {
                                        detcticket rr2 = db.detctickets.AsNoTracking().Where(x => x.detcticketid == rr.detcticketid).FirstOrDefault();
                                        if (rr2 != null)
                                        {
                                            lstk = db.detctickets.AsNoTracking().Where(x => x.cticketid == rr2.cticketid).Select(x => x.detcticketid).ToList();
                                        }
                                    }
                                }
                            }
                        }                        
                        db.Database.BeginTransaction();
                        // The prodidparent case takes precedence over the grouped cbl or ticket
                        // delete, even when deletebl collected ids.
                        if (prodidparent > 0)
                        {
                            db.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0} and ( detcfactureid={1} or produitid={2})", Entity.cfactureid, id, prodidparent);                            
                        }
                        else
                        {
                            if (lsls!=null && lsls.Count>0)
                            {
                                // The untracked rows found here are attached as deleted by
                                // RemoveRange and removed by SaveChanges inside the transaction
                                // opened above, so the commit or rollback covers them too.
                                var rril = db.detcfactures.AsNoTracking().Where(x => x.cfactureid == Entity.cfactureid && x.detcblid!=null && lsls.Any(vv => vv==x.detcblid)).ToList();
                                if (rril!=null && rril.Count > 0)
                                {
                                    db.detcfactures.RemoveRange(rril);
                                    db.SaveChanges();
                                }
                            }
                            else if (lstk != null && lstk.Count > 0)
                            {
                                var rril = db.detcfactures.AsNoTracking().Where(x => x.cfactureid == Entity.cfactureid && x.detcticketid != null && lstk.Any(vv => vv == x.detcticketid)).ToList();
                                if (rril != null && rril.Count > 0)
                                {
                                    db.detcfactures.RemoveRange(rril);
                                    db.SaveChanges();
                                }
                            }
                            else
                            {
                                // Default path: a single line, matched on both the invoice id and
                                // the line id.
                                db.Database.ExecuteSqlRaw("delete from detcfactures where cfactureid={0} and detcfactureid={1}", Entity.cfactureid, id);
                            }
                        }
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Saves a new line from a filled grid row. Checks run in this order and each can stop it:
        /// isdbcompta, the stock min rule, the discount ceilings, then the merge with an existing
        /// line of the same product. Only when none stops it is a detcfactures row inserted in a
        /// separate context, after which the grid and header reload.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                if (mydbinit.isdbcompta)
                    return;
                // modestockmin 1 asks for confirmation and modestockmin 2 refuses when the stock
                // left after this quantity would drop below the row's minimum. Example: stock 10,
                // quantity 8 and minimum 3 leave 2, below 3, so the rule fires; other modestockmin
                // values skip the check.
                if (mydbinit.modestockmin == 1)
                {
                    if (rr.qtestock-rr.qte < rr.qtestockmin)
                    {
                        if (DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?",System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                }else if (mydbinit.modestockmin == 2)
                {
                    if (rr.qtestock - rr.qte < rr.qtestockmin)
                    {
                        DXMessageBox.Show(string.Format("Stock non Disponible"));
                        return;
                    }
                }
                
                // Discount ceilings apply only to non-promo lines with a discount strictly between
                // 0 and 100, so a full 100% discount bypasses them. The product's remise_max, the
                // client's plafonremise and the user's plafonremise are checked in that order, and
                // a ceiling of 0 means none. Example: remise 15 against remise_max 10 is refused
                // and the message shows 10.
                if (!rr.ispromo)
                {
                    if (rr.remise > 0 && rr.remise < 100)
                    {
                        var pp = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                        if (pp.remise_max > 0 && pp.remise_max < rr.remise)
                        {
                            DXMessageBox.Show("Attention ,Plafon Remise = " + pp.remise_max.ToString("0.###"));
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
                // With isregroupeqte on and moderegroupeqte other than 1, a product that already
                // has a saved line (id set) is offered for merging. Refusing discards the new row
                // by reloading the grid; accepting adds its quantity to the existing line, saves
                // that line through editrowdet and reloads. The match uses SelectedProduct, which
                // getproduitbyid set, rather than the row's own produitid.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte!=1 )
                {
                    var art = _Listedets.Where(x => x.produitid == this.SelectedProduct.produitid && x.id!=null).FirstOrDefault();
                    if (art != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }
                        // Totals of the merged line are recomputed from its own unit prices with
                        // both discounts compounded. Example: existing qte 3 at HT 20 plus a new
                        // qte 2 gives qte 5 and totalht 100; with remise 10 and remise2 5 the net
                        // HT is 100 × 0.9 × 0.95 = 85.5.
                        art.qte = art.qte + rr.qte;
                        art.totalht = art.qte * art.prixht;
                        art.totalhtnet = art.totalht * (1 - art.remise / 100) * (1 - art.remise2/100);
                        art.totalttc = art.prixttc * art.qte;
                        art.totalttcnet = art.totalttc * (1 - art.remise / 100) * (1 - art.remise2 / 100);
                        
                        art.prixttcnet = art.prixttc * (1 - art.remise / 100) * (1 - art.remise2 / 100);
                        editrowdet(art);                        
                        remplirgriddet();
                        return;
                    }
                }
                using (var db = new departmentContext())
                {
                    try
                    {
                        // The tax amounts come from the net HT: dc and fodec are plain percentages
                        // of it, while TVA is charged on the net HT already raised by dc and
                        // fodec. Example: net HT 90 with dc 1, fodec 1 and TVA 19 gives vtaxe1
                        // 0.9, vtaxe2 0.9 and vtva 90 × 1.02 × 0.19 = 17.442.
                        decimal tvapart = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva/100);
                        decimal dcpart = rr.totalhtnet * (rr.dc / 100);
                        decimal fodpart = rr.totalhtnet * (rr.fodec / 100);
                        // Listedets is sorted by ordre descending, so its first row holds the
                        // highest order; the new line takes that plus one, or 1 on an empty
                        // invoice, and shows at the top after the reload.
                        var cd= Listedets.FirstOrDefault();
                        int myordre = 1;
                        if(cd!=null)
                        {
                            myordre = cd.ordre + 1;
                        }
                        // The new row's siteid comes from Mysiteid and its date from the header;
                        // produitid is cast from the nullable id, so a row without a product fails
                        // here and the error is shown in a message box.
                        db.detcfactures.Add(new detcfacture() { 
                            cfactureid = Entity.cfactureid,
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
                            vtva =tvapart, 
                            taxe1 = rr.dc,
                            vtaxe1 = dcpart,
                            taxe2 = rr.fodec,
                            vtaxe2 = fodpart,
                            siteid = this.Mysiteid, 
                            date = Entity.cfacturedate,
                            description = rr.description,
                            ordre= myordre,prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat
                        });
                        db.SaveChanges();
                    }catch(Exception ex) { DXMessageBox.Show(ex.Message); }
                }
                // The reloads run even after a failed insert, so the grid shows what the database
                // holds.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Writes the quantities, prices, totals, discounts, description and recomputed tax amounts
        /// of an existing line back to its detcfactures row, found by line id within this invoice;
        /// tax rates, product and ordre are left as stored. The same discount ceilings as in
        /// addrowdet run first. Only the header reloads afterwards, so callers that need a fresh
        /// grid call remplirgriddet themselves, as the merge in addrowdet does.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                if (mydbinit.isdbcompta)
                    return;
                if (!rr.ispromo)
                {
                    if (rr.remise > 0 && rr.remise < 100)
                    {
                        var pp = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                        if (pp.remise_max > 0 && pp.remise_max < rr.remise)
                        {
                            DXMessageBox.Show("Attention ,Plafon Remise = " + pp.remise_max.ToString("0.###"));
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
                using (var db = new departmentContext())
                {
                    try
                    {
                        // Same tax split as addrowdet: dc and fodec on the net HT, TVA on the net
                        // HT raised by both.
                        decimal tvapart = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva/100);
                        decimal dcpart = rr.totalhtnet * (rr.dc / 100);
                        decimal fodpart = rr.totalhtnet * (rr.fodec / 100);
                        // The row is read tracked, so Attach changes nothing and setting the state
                        // to Modified marks every column for update, not only the ones assigned
                        // here.
                        var cp = db.detcfactures.Where(x => x.detcfactureid == rr.id && x.cfactureid == Entity.cfactureid).FirstOrDefault();
                        if (cp != null)
                        {                            
                            cp.vtva = tvapart;
                            cp.vtaxe1 = dcpart;
                            cp.vtaxe2 = fodpart;
                            cp.qte = rr.qte;
                            cp.ht = rr.prixht;
                            cp.ttc = rr.prixttc;
                            cp.totalht = rr.totalht;
                            cp.totalhtnet = rr.totalhtnet;
                            cp.totalttc = rr.totalttc;
                            cp.totalttcnet = rr.totalttcnet;
                            cp.ttcnet = rr.prixttcnet;
                            cp.remise = rr.remise;
                            cp.remise2 = rr.remise2;
                            cp.description = rr.description;
                            db.detcfactures.Attach(cp);
                            db.Entry(cp).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }
                    catch (Exception ex) { }
                }
                myrefresh();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Renumbers the ordre column from the current grid order in one transaction: the first row
        /// gets the row count and each next row one less, so the top row ends with the highest
        /// ordre and the last with 1, matching the descending sort used by remplirgriddet. Example:
        /// three rows get 3, 2 and 1. An empty grid returns at once; a failure is rolled back
        /// without a message and the grid still reloads.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any())
                    return;
                string myupdatetype = "";
                string colupdate = "";
                myupdatetype = "detcfactures";colupdate = "detcfactureid";
                using (var db = new departmentContext())
                {
                    try
                    {
                        var mm = this.Listedets.Count;
                        db.Database.BeginTransaction();
                        foreach (var vv in this.Listedets)
                        {
                            // The table and column names are fixed strings joined into the SQL
                            // text; only the order value and the line id are passed as parameters.
                            db.Database.ExecuteSqlRaw("update " + myupdatetype + " set ordre={0} where " + colupdate + "={1} ", mm, vv.id);                                
                            mm = mm - 1;
                        }
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex) { db.Database.RollbackTransaction(); }
                }
                remplirgriddet();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        /// <summary>
        /// Grid rows of the current invoice. remplirgriddet replaces the whole collection rather
        /// than editing it, so bindings receive a new instance each time; it is null until first
        /// filled.
        /// </summary>
        ObservableCollection<Detailvente> _Listedets;
        public ObservableCollection<Detailvente> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value) return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        /// <summary>
        /// Replaces the grid rows with this invoice's lines from detcfactureviews, shaped by
        /// Detailvente.GetInfocfacture according to modeaffichedetdocument and sorted by ordre
        /// descending, the order Rorder and addrowdet rely on.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // Set to an empty list first, so a new invoice or a failed query leaves an empty
                // grid rather than the previous rows.
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew())
                {
                    return;
                }
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocfacture(mycontext.detcfactureviews.Where(x => x.documentid == this.Entity.cfactureid),mydbinit.modeaffichedetdocument).OrderByDescending(x=>x.ordre));
            }
            catch (Exception ex) { }

        }

        int _Mymodestock = 0;
        public int Mymodestock
        {
            get { return _Mymodestock; }
            set
            {
                if (_Mymodestock == value) return;
                _Mymodestock = value;
                this.RaisePropertyChanged(x => x.Mymodestock);
                Entity.modestock = Mymodestock;
            }
        }
        public virtual string TileEdit { get; set; }
        public bool Nochangesite { get; set; }

        System.Nullable<int> mymodalitereglementid = null;
        public bool Isnondeclare { get; set; }
        /// <summary>
        /// Called when Entity is replaced, including each reload by myrefresh. It recomputes the
        /// lock and visibility flags, copies header fields into the My* properties, whose setters
        /// also write back into Entity, then compares mode, site and client with the ancien*
        /// snapshot: each difference runs the matching recalculation and clears Loadeddetail.
        /// EditOrder(0) then rebuilds the line tab if needed and the snapshot is refreshed. Each
        /// recalculation ends with myrefresh, which reloads the entity and so runs this method
        /// again with the new snapshot already taken.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                this.Showtypefacture = mydbinit.typefactureid > 0;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
                this.Isedit = !IsNew();
                this.RaisePropertyChanged(vm => vm.Isedit);
                this.Showtypeimpression = mydbinit.typeimpressionid > 0;
                this.RaisePropertyChanged(vm => vm.Showtypeimpression);
                this.Mystate = IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                if (Entity != null && this.Repository.HasPrimaryKey(Entity))
                {
                    // The site can be changed only on a new invoice and only by users with the
                    // updatesitevente right.
                    Nochangesite = (!IsNew() || !mydbinit.verifdroitbyname("updatesitevente"));
                    this.RaisePropertyChanged(vm => vm.Nochangesite);
                    Nochangeclient = (!IsNew() && (Entity.acompte > 0 || (Entity.totalqte > 0 && (notupdateclient || Entity.cblid != null || Entity.cticketid != null || Entity.ccommandeid != null))));
                    this.RaisePropertyChanged(vm => vm.Nochangeclient);
                    Nochangemodestock =(!IsNew() && Entity.totalqte>0);
                    this.RaisePropertyChanged(vm => vm.Nochangemodestock);
                    // Tab title and LabelAvoir follow the invoice number; a saved invoice without
                    // docavoirnumero shows no avoir label.
                    if (IsNew())
                    {
                        TileEdit = "Nouveau Facture Client";
                        this.LabelAvoir = "";
                    }
                    else
                    {
                        TileEdit = "Facture Client N° " + Entity.cfacturenumero.ToString();
                        this.LabelAvoir = !string.IsNullOrEmpty(Entity.docavoirnumero) ? string.Format("Avoir N° {0}", Entity.docavoirnumero) : "";
                    }
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    // When a typefactureid setting exists, only saved undeclared invoices of that
                    // type count as non-declared; without the setting any saved undeclared invoice
                    // does.
                    if (mydbinit.typefactureid > 0)
                    {
                        Isnondeclare = !IsNew() && !Entity.declare && Entity.typefactureid == mydbinit.typefactureid;
                        this.RaisePropertyChanged(vm => vm.Isnondeclare);
                    }
                    else
                    {
                        Isnondeclare = !IsNew() && !Entity.declare;
                        this.RaisePropertyChanged(vm => vm.Isnondeclare);
                    }
                    Showsite = mydbinit.showsitevente;
                    Showmodestock = mydbinit.modestock > 0;
                    this.RaisePropertyChanged(vm => vm.Showmodestock);
                    // Assigning the My* properties runs their setters: Myclientid also loads
                    // Selectedclient with its solde and echeance, and each setter writes its value
                    // back into Entity.
                    Myclientid = Entity.clientid;
                    this.RaisePropertyChanged(vm => vm.Myclientid);

                    Mymodestock = Entity.modestock;
                    this.RaisePropertyChanged(vm => vm.Mymodestock);

                    Mymodeid = Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);

                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);

                    // recalculdet repeats this comparison itself, and recalcultarif reads
                    // ancienclientid, so these calls must come before the snapshot is updated
                    // further down.
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                    {
                        recalculdet();
                        Loadeddetail = false;
                    }
                    if(anciensiteid >0 && anciensiteid != Mysiteid)
                    {
                        recalculsite();
                        Loadeddetail = false;
                    }
                    // A client change reprices the lines only when ismultitarif is on; otherwise
                    // the lines keep their prices.
                    if (mydbinit.ismultitarif && ancienclientid > 0 && ancienclientid != this.Myclientid)
                    {
                        recalcultarif();
                        Loadeddetail = false;
                    }
                    // Rebuilds the line tab when Loadeddetail is false, for example after one of
                    // the recalculations above; with the flag still set it does nothing.
                    EditOrder(0);
                    // The snapshot is refreshed only after the tests above, so the next entity
                    // change is compared with what this load showed.
                    ancienmodeid = Mymodeid;
                    ancienclientid = Myclientid;
                    anciensiteid = Mysiteid;
                    Myetatid = Entity.etatfactureid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                    // Null ids become 0 here, and the setters of Mytypefactureid and
                    // Mytypeimpressionid write only positive values back, so 0 leaves the entity's
                    // null in place. A positive Mytypefactureid may also switch Mymodeid to the
                    // mode of Selectedtypefacture.
                    if (Entity.typefactureid != null) Mytypefactureid = Entity.typefactureid.Value; else Mytypefactureid = 0;
                    if (Entity.typeimpressionid != null) Mytypeimpressionid = Entity.typeimpressionid.Value; else Mytypeimpressionid = 0;
                    Mydescription = Entity.description;
                    this.RaisePropertyChanged(vm => vm.Mydescription);

                    Mychauffeurid = Entity.chauffeurid;
                    this.RaisePropertyChanged(vm => vm.Mychauffeurid);
                    Myvehiculeid = Entity.vehiculeid;
                    this.RaisePropertyChanged(vm => vm.Myvehiculeid);

                    // Copied after the client, so the entity's own modalitereglementid replaces
                    // any value set earlier in this method.
                    Mymodalitereglementid = Entity.modalitereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);

                    if (Entity.employeeid != null)
                        Myemployeeid = Entity.employeeid.Value;
                    else Myemployeeid = null;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);

                    this.RaisePropertyChanged(vm => vm.Mytypefactureid);
                    this.RaisePropertyChanged(vm => vm.Mytypeimpressionid);
                    
                }
                else
                {
                    // Without an entity or a key, only the title is set; flags and My* values keep
                    // whatever they held.
                    TileEdit = "Nouveau Facture Client";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Reprices every line when a client change moved the invoice between the first and second
        /// price sets. The previous client counts as tarif 2 only if its row has tarifid exactly 2,
        /// otherwise 1; the new client's tarifid counts as 1 when null. Equal values mean nothing
        /// to do and no reload. Otherwise each line takes ht_vente2 and ttc_vente2 for a tarif
        /// above 1, else ht_vente and ttc_vente, keeps its quantity, discount and tax rates, and
        /// has its totals rewritten in one transaction before the header reloads.
        /// </summary>
        private void recalcultarif()
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        int tarifid = 1;
                        if (Selectedclient.tarifid != null)
                            tarifid = Selectedclient.tarifid.Value;
                        int ancientarifid = 1;
                        var cltancien = db.clients.AsNoTracking().Where(x => x.clientid == ancienclientid && x.tarifid == 2).FirstOrDefault();
                        if (cltancien != null)
                            ancientarifid = 2;
                        if (ancientarifid == tarifid) return;

                        var detl = db.detcfactures.AsNoTracking().Where(x => x.cfactureid == Entity.cfactureid).ToList();
                        decimal dc = 0, fodec = 0, dcpart = 0, fodpart = 0, tvapart = 0, totalttc = 0, ttc = 0, ht = 0;
                        db.Database.BeginTransaction();
                        foreach (var dd in detl)
                        {
                            // A product row that cannot be found makes produ null, and the
                            // resulting exception rolls back the whole repricing.
                            var produ = db.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                            if (tarifid > 1)
                            {
                                ht = produ.ht_vente2;
                                ttc = produ.ttc_vente2;
                            }
                            else
                            {
                                ht = produ.ht_vente;
                                ttc = produ.ttc_vente;
                            }
                            // Line arithmetic for HT 20, qte 5 and remise 10: totalht 100 and net
                            // 90. With dc 1, fodec 1 and TVA 19 the tax amounts are 0.9, 0.9 and
                            // 90 × 1.02 × 0.19 = 17.442, so totalttcnet is 109.242, and totalttc,
                            // which adds the same amounts to the gross 100, is 119.242.
                            dd.totalht = ht * dd.qte;
                            dd.totalhtnet = (ht * dd.qte) * (1 - dd.remise / 100);
                            dc = dd.taxe1;
                            fodec = dd.taxe2;
                            dcpart = dd.totalhtnet * dd.taxe1 / 100;
                            var totalhtnet = dd.totalhtnet;
                            fodpart = totalhtnet * fodec / 100;
                            tvapart = totalhtnet * (1 + fodec / 100 + dc / 100) * (dd.tva / 100);
                            totalttc = dd.totalht + dcpart + fodpart + tvapart;
                            dd.totalttcnet = dd.totalhtnet + dcpart + fodpart + tvapart;
                            dd.ht = ht;
                            // The stored unit TTC is rebuilt from the new HT with the line's
                            // rates, replacing the catalogue TTC read above: 20 × 1.02 × 1.19 =
                            // 24.276.
                            ttc = dd.ht * (1 + dc / 100 + fodec / 100) * (1 + dd.tva / 100);
                            dd.ttc = ttc;
                            db.Database.ExecuteSqlRaw("update detcfactures set ht={0},ttc={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6},totalhtnet={7},totalht={8} where detcfactureid={9}",
                                ht, ttc, dcpart, fodpart, tvapart, totalttc, dd.totalttcnet, dd.totalhtnet, dd.totalht, dd.detcfactureid);                            
                        }                       
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                myrefresh();
            }
            catch(Exception ex) { }
        }
        /// <summary>
        /// Mirrors Entity.modalitereglementid; on a new invoice the Selectedclient setter fills it
        /// from the client.
        /// </summary>
        public System.Nullable<int> Mymodalitereglementid
        {
            get { return mymodalitereglementid; }
            set
            {
                if (mymodalitereglementid== value)
                    return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }
        /// <summary>
        /// Loaded untracked on first read and then cached for the life of the view model; assigning
        /// a new list raises the change.
        /// </summary>
        List<modalitereglement> _Lookupmodalitereglements = null;
        public List<modalitereglement> Lookupmodalitereglements
        {
            get {
                if (_Lookupmodalitereglements == null) _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                return _Lookupmodalitereglements; }
            set
            {
                if (_Lookupmodalitereglements == value) return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        /// <summary>
        /// Starts at 0 rather than null; OnEntityChanged replaces it with the entity's vehiculeid,
        /// null included.
        /// </summary>
        System.Nullable<int> myvehiculeid = 0;
        public System.Nullable<int> Myvehiculeid
        {
            get { return myvehiculeid; }
            set
            {
                if (myvehiculeid == value)
                    return;
                myvehiculeid = value;
                this.RaisePropertyChanged(x => x.Myvehiculeid);
                Entity.vehiculeid = Myvehiculeid;
            }
        }
        /// <summary>
        /// Starts at 0 rather than null; OnEntityChanged replaces it with the entity's chauffeurid,
        /// null included.
        /// </summary>
        System.Nullable<int> mychauffeurid = 0;
        public System.Nullable<int> Mychauffeurid
        {
            get { return mychauffeurid; }
            set
            {
                if (mychauffeurid == value)
                    return;
                mychauffeurid = value;
                this.RaisePropertyChanged(x => x.Mychauffeurid);
                Entity.chauffeurid = Mychauffeurid;
            }
        }
        /// <summary>
        /// Same caching as Lookupmodalitereglements: untracked, loaded on first read, kept until
        /// replaced.
        /// </summary>
        List<vehicule> _Lookupvehicules = null;
        public List<vehicule> Lookupvehicules
        {
            get {
                if (_Lookupvehicules == null) _Lookupvehicules = mycontext.vehicules.AsNoTracking().ToList();
                return _Lookupvehicules; }
            set
            {
                if (_Lookupvehicules == value) return;
                _Lookupvehicules = value;
                this.RaisePropertyChanged(x => x.Lookupvehicules);
            }
        }
        
        private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var value = this.Entity;
            this.Entity = null;
            this.Entity = value;

            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Lookups served through the base's GetLookUpEntitiesViewModel from the unit of work,
        /// unlike the List lookups in this class, which query mycontext directly and cache the
        /// result.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupdevises, x => x.devises);
            }
        }
        
        public IEntitiesViewModel<Galvalia.Model.agenceb> Lookupagencebs
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupagencebs, x => x.agencebs);
            }
        }
        
        /// <summary>
        /// When this is null at save time, SaveCore takes the deviseid from the selected client.
        /// </summary>
        private devise selecteddevise;

        public devise Selecteddevise
        {
            get
            {
                return selecteddevise;
            }
            set
            {                
                if (selecteddevise == value)
                    return;
                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
        
        /// <summary>
        /// Rewrites the tax columns of every line after the invoice mode changed, following the new
        /// mode's istaxe and istva flags, in a separate context and transaction per branch. It
        /// repeats the ancienmodeid test from OnEntityChanged, so a call without a mode change only
        /// reloads the header. HT, quantity and discounts are kept, rates come from each product's
        /// current vente rates where the mode allows them, and a failure is rolled back without a
        /// message.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    modepiece rr = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (rr != null)
                    {
                        if (rr.istaxe && rr.istva)
                        {                            
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    db.Database.BeginTransaction();
                                    // Both flags: all rates and tax amounts are zeroed and every
                                    // TTC column takes the value of its HT counterpart, as
                                    // getproduitbyid does for new lines under the same mode.
                                    db.Database.ExecuteSqlRaw("update detcfactures set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cfactureid={0}", Entity.cfactureid);
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    db.Database.RollbackTransaction();
                                }
                            }                            
                        }
                        else
                        {
                            if (rr.istva)
                            {
                                // istva alone keeps dc and fodec from the product and zeroes TVA.
                                // Example with totalht 100, net HT 90, dc 1 and fodec 1: vtaxe1
                                // and vtaxe2 are 0.9 each, totalttcnet is 90 × 1.02 = 91.8 and
                                // totalttc is 100 + 0.9 + 0.9 = 101.8, while the unit ttc becomes
                                // HT × 1.02. In this branch tvapart carries totalttc and vtva
                                // carries the unit ttc.
                                decimal dc = 0, fodec = 0, tvapart = 0, fodpart = 0, dcpart = 0, vtva = 0, ttcnet = 0;
                                using (var db = new departmentContext())
                                {
                                    try
                                    {
                                        var detl = db.detcfactures.Where(x => x.cfactureid == Entity.cfactureid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in detl)
                                        {
                                            var produ = db.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dc = produ.dcvente;
                                            fodec = produ.fodecvente;
                                            dcpart = dd.totalhtnet * dc / 100;
                                            ttcnet = dd.totalhtnet;
                                            fodpart = ttcnet * fodec / 100;
                                            ttcnet = ttcnet * (1 + fodec / 100 + dc / 100);
                                            tvapart = dd.totalht + dcpart + fodpart;
                                            vtva = dd.ht * (1 + dc / 100 + fodec / 100);
                                            db.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcfactureid={7}",
                                                dc, fodec, dcpart, fodpart, vtva, tvapart, ttcnet, dd.detcfactureid);
                                        }
                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        db.Database.RollbackTransaction();
                                    }
                                }
                            }
                            else if (rr.istaxe)
                            {
                                // istaxe alone zeroes dc and fodec and keeps TVA from the product.
                                // Example with totalht 100, net HT 90 and TVA 19: vtva is 17.1,
                                // totalttcnet 107.1 and totalttc 100 + 17.1 = 117.1, and the unit
                                // ttc becomes HT × 1.19. Here ttcnet carries totalttc, and vtva,
                                // once raised by the TVA, carries totalttcnet.
                                decimal dc = 0, fodec = 0, pdc = 0, pfodec = 0, tvapart = 0, fodpart = 0, dcpart = 0, vtva = 0, ttcnet = 0, ttc = 0;
                                decimal tva = 0;
                                using (var db = new departmentContext())
                                {
                                    try
                                    {
                                        var detl = db.detcfactures.Where(x => x.cfactureid == Entity.cfactureid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in detl)
                                        {
                                            dc = 0; fodec = 0; pdc = 0; pfodec = 0; tvapart = 0; fodpart = 0; dcpart = 0;
                                            var produ = db.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            vtva = dd.totalhtnet;
                                            tva = produ.tvavente;
                                            tvapart = vtva * tva / 100;
                                            vtva = vtva * (1 + tva / 100);
                                            ttcnet = dd.totalht + tvapart;
                                            ttc = dd.ht * (1 + tva / 100);
                                            db.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcfactureid={9}",
                                                dc, fodec, tva, dcpart, fodpart, tvapart, ttc, ttcnet, vtva, dd.detcfactureid);
                                        }
                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        db.Database.RollbackTransaction();
                                    }
                                }
                            }
                            else
                            {
                                // Neither flag: all three rates come back from the product.
                                // Example with totalht 100, net HT 90, dc 1, fodec 1 and TVA 19:
                                // vtaxe1 and vtaxe2 0.9, vtva 91.8 × 0.19 = 17.442, totalttcnet
                                // 91.8 × 1.19 = 109.242, totalttc 100 + 0.9 + 0.9 + 17.442 =
                                // 119.242, unit ttc HT × 1.02 × 1.19. Here tvapart carries
                                // totalttc and totaltva the TVA amount.
                                decimal dc = 0, fodec = 0, tvapart = 0, fodpart = 0, dcpart = 0, vvtva = 0, ttcnet = 0;
                                decimal tva = 0;
                                using (var db = new departmentContext())
                                {
                                    try
                                    {
                                        var detl = db.detcfactures.Where(x => x.cfactureid == Entity.cfactureid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in detl)
                                        {
                                            var produ = db.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            dc = produ.dcvente;
                                            fodec = produ.fodecvente;
                                            dcpart = dd.totalhtnet * dc / 100;
                                            ttcnet = dd.totalhtnet;
                                            fodpart = ttcnet * fodec / 100;
                                            ttcnet = ttcnet * (1 + fodec / 100 + dc / 100);
                                            tva = produ.tvavente;
                                            var totaltva = ttcnet * tva / 100;
                                            ttcnet = ttcnet * (1 + tva / 100);
                                            tvapart = dd.totalht + dcpart + fodpart + totaltva;
                                            vvtva = dd.ht * (1 + dc / 100 + fodec / 100) * (1 + tva / 100);
                                            db.Database.ExecuteSqlRaw("update detcfactures set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcfactureid={9}",
                                                dc, fodec, tva, dcpart, fodpart, totaltva, vvtva, tvapart, ttcnet, dd.detcfactureid);
                                        }
                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        db.Database.RollbackTransaction();
                                    }

                                }
                            }
                        }
                    }
                }

                // Reloads the header whether or not any line was rewritten.
                myrefresh();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        protected override void OnEntitySaved(long primaryKey, Galvalia.Model.cfacture entity, bool isNewEntity)
        {
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
        }
        protected override void OnBeforeEntitySaved(long primaryKey, Galvalia.Model.cfacture entity, bool isNewEntity)
        {
            base.OnBeforeEntitySaved(primaryKey, entity, isNewEntity);
        }

        /// <summary>
        /// Checks and completes the header before delegating to the base save; returning false
        /// cancels the save. Nothing is saved when isdbcompta is set. A new invoice is refused when
        /// the client's solde or echeance has reached its positive ceiling, and a saved invoice
        /// with quantities and an acompte is refused outright. Then client, state, mode, deviseid,
        /// droittimbre, avimpot and totalrs and, for a new invoice, site, user and number are
        /// filled in.
        /// </summary>
        protected override bool SaveCore()
        {

            if (mydbinit.isdbcompta)
                return false;
            bool isnew = IsNew();
            try
            {
                bool isplafon=false;
                // An exception inside these checks is swallowed and the save continues as though
                // no ceiling was reached.
                try
                {
                    // The solde and echeance ceilings are checked only for a new invoice; both
                    // messages can appear before the save is refused.
                    if (isnew)
                    {
                        if(this.Selectedclient !=null)
                        {
                            // Selectedclient may lag behind Myclientid, so it is re-read from
                            // LookUpclients before the ceilings are checked.
                            if(this.Selectedclient.clientid!=this.Myclientid)
                            {
                                this.Selectedclient = LookUpclients.Entities.Where(x => x.clientid == Myclientid).FirstOrDefault();
                            }
                            
                            // A ceiling of zero disables the check, and reaching it exactly
                            // already refuses. Example: plafonsolde 5000 with solde 5000 refuses;
                            // solde 4999.999 passes.
                            if (Selectedclient.plafonsolde > 0 && Selectedclient.solde >= Selectedclient.plafonsolde)
                            {
                                DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Solde = {0}", Selectedclient.plafonsolde.ToString("### ##0.000")));
                                isplafon=true;
                            }
                            
                            if (Selectedclient.plafonecheance > 0 && Selectedclient.echeance >= Selectedclient.plafonecheance)
                            {
                                DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Echéance = {0}", Selectedclient.plafonecheance.ToString("### ##0.000")));
                                isplafon = true;
                            }
                        }
                    }
                    else
                    {
                        // The same condition is sent to the detail tab as nochange by EditOrder.
                        if ((Entity.totalqte > 0) && (Entity.acompte > 0))
                        {
                            DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                            return false;
                        }
                    }
                }
                catch (Exception ex) 
                {
                }
                if (isplafon)
                    return false;
                // The selected client, state and mode override the entity's ids only when set;
                // otherwise the values already written by the My* setters stay.
                if (Selectedclient != null)
                    Entity.clientid = Selectedclient.clientid;
                if (Selectedetat != null)
                    Entity.etatfactureid = Selectedetat.etatfactureid;
                if (Selectedmode != null)
                    Entity.modepieceid = Selectedmode.modepieceid;                
                // The client's deviseid is copied only when Selecteddevise is null and the client
                // has one.
                if (Selecteddevise == null && Selectedclient!=null)
                {
                    if (Selectedclient.deviseid != null)
                    {
                        Entity.deviseid = Selectedclient.deviseid;
                    }
                }
                // A mode with istimbre saves a zero droittimbre; any other mode, or none, takes
                // the company's droittimbre.
                if (Selectedmode != null && Selectedmode.istimbre)
                    Entity.droittimbre = 0;
                else
                    Entity.droittimbre = mydbinit.mysociete.droittimbre;
                // avimpot comes from the mode's avsurimpot when positive; otherwise both avimpot
                // and totalavimpot are reset to 0.
                if (Selectedmode != null && Selectedmode.avsurimpot > 0)
                {
                    Entity.avimpot = Selectedmode.avsurimpot;
                }
                else
                {
                    Entity.avimpot = 0;Entity.totalavimpot = 0;
                }                
                Entity.retenuetva = Selectedmode.retenuetva;
                // totalrs is tauxrs percent of totalttc plus retenuetva percent of totaltva.
                // Example: totalttc 1190 at tauxrs 1.5 gives 17.85, and totaltva 190 at retenuetva
                // 25 adds 47.5, for 65.35.
                Entity.totalrs = (Entity.totalttc * Entity.tauxrs / 100) + (Entity.totaltva * Entity.retenuetva / 100);
                if (IsNew())
                {
                    // A new invoice falls back to the current user's site only when Mysiteid is
                    // not positive, takes the current user id, and gets its number from
                    // cfacture.Getnumber with the invoice year and Mytypefactureid just before the
                    // insert.
                    if (Mysiteid <= 0) Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;                    
                    Entity.cfacturenumero = Galvalia.Model.cfacture.Getnumber(mycontext.cfactures.AsNoTracking(), Entity.cfacturedate.Year,this.Mytypefactureid);
                }
                else
                {
                    // An invoice with a cblid or cticketid may not move to another site: the save
                    // is refused and the header is reloaded from the database.
                    if (Entity.cblid != null || Entity.cticketid != null)
                    {
                        if (anciensiteid > 0 && anciensiteid != Mysiteid)
                        {
                            DXMessageBox.Show("Modification site Impossible");
                            myrefresh();
                            return false;
                        }
                    }
                }                
                // Reached only after every check passed and the header fields were completed; the
                // base save's result is returned.
                return base.SaveCore();
            }catch(Exception ex) { DXMessageBox.Show(ex.Message); return false; }
        }


        private System.Action ActionToExecuteWhenUiLoaded;
        DispatcherTimer dispatchTimer;
        /// <summary>
        /// Stores the action and starts a DispatcherTimer with a zero interval at ContextIdle
        /// priority on the application dispatcher, so UiLoaded runs once pending layout and input
        /// work is done. A second call replaces both the action and the timer.
        /// </summary>
        public void LaunchThisWhenUiLoaded(Action toExec)
        {
            ActionToExecuteWhenUiLoaded = toExec;

            dispatchTimer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ContextIdle, this.UiLoaded, System.Windows.Application.Current.Dispatcher);
        }

        /// <summary>
        /// Runs the stored action on a thread-pool thread through Task.Run, so the action must not
        /// touch UI objects directly; the timer is stopped only after the action has finished.
        /// </summary>
        protected async void UiLoaded(object sender, EventArgs e)
        {
            if (ActionToExecuteWhenUiLoaded != null)
            {
                await Task.Run(ActionToExecuteWhenUiLoaded);
            }
            dispatchTimer.Stop();
        }
        /// <summary>
        /// Sets Loadedcommande, which EditOrder requires unless saisiegridrow is on, and for a
        /// saved invoice builds the line tab right away. The flag is set again after the try so it
        /// also holds for a new invoice or after a failure.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {
                    this.Loadedcommande=true;
                    this.EditOrder(0);
                }
            }
            catch(Exception ex) { }
            this.Loadedcommande = true;
        }
        /// <summary>
        /// Per-tab flags set once EditOrder has filled that tab; in this class only Loadeddetail is
        /// ever cleared, so the other tabs are built once per view model.
        /// </summary>
        public bool Loadedbls { get; set; }
        public bool Loadedtickets { get; set; }
        bool Loadedreglement { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }
        /// <summary>
        /// Receives the detail Frame from the view; an object that is not a Frame leaves myfram
        /// null. EditOrder(0) then tries to fill it, which needs Loadedcommande or saisiegridrow.
        /// </summary>
        [Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = obj as System.Windows.Controls.Frame;
                    this.EditOrder(0);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Lazily fills the tab whose index is passed: 0 the invoice lines, 2 cblFacturationView, 3
        /// cticketFacturationView, 4 piecejointeView, 5 noteView; other indexes do nothing. Each
        /// tab is built once, guarded by its Loaded flag, and never for a new invoice. Nothing
        /// happens before ViewLoaded set Loadedcommande unless saisiegridrow is on. The parameter
        /// must be a boxed int or null; anything else throws in the cast and is swallowed.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande && !mydbinit.saisiegridrow)
                    return;
                if (parameter != null)
                {
                    int index = (int)parameter;
                    switch (index)
                    {
                        case 0:
                            {
                                if (!Loadeddetail)
                                {
                                    if (this == null || Entity == null || IsNew())
                                    {
                                        return;
                                    }
                                    // In grid-entry mode the lines live in Listedets on this view
                                    // model; otherwise a separate detailventeViewModel is built,
                                    // parented to this one, and shown in myfram.
                                    if (mydbinit.saisiegridrow)
                                    {
                                        remplirgriddet();
                                        Loadeddetail=true;
                                    }
                                    else
                                    {
                                        if (this.myfram == null)
                                            return;
                                        var nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                        Dictionary<string, object> sp = new Dictionary<string, object>();
                                        sp.Add("typeid", 3);
                                        sp.Add("documentid", this.Entity.cfactureid);
                                        sp.Add("clientid", this.Entity.clientid);
                                        sp.Add("date", this.Entity.cfacturedate);
                                        sp.Add("siteid", this.Entity.siteid);
                                        // nochange is true under the same condition on which
                                        // SaveCore refuses to save an existing invoice: positive
                                        // totalqte and a positive acompte.
                                        sp.Add("nochange",(Entity.totalqte>0 && Entity.acompte>0));                                        
                                        modepiece? md = Selectedmode;
                                        if (md == null || md.modepieceid != Entity.modepieceid)
                                        {
                                            md = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                                        }
                                        sp.Add("Mymode", md);
                                        if (this.Entity.cblid != null)
                                            sp.Add("cblid", this.Entity.cblid);
                                        var myfild = new detailventeViewModel();
                                        myfild.setparams(sp);
                                        myfild.SetParentViewModel(this);
                                        var simpleview = new Galvalia.Views.detailView() { DataContext = myfild };
                                        // Loadeddetail is set only after navigation, so a later
                                        // call retries when myfram was missing.
                                        if (myfram != null)
                                        {
                                            myfram.Navigate(simpleview);
                                            Loadeddetail=true;
                                        }
                                    }
                                }
                                break;
                            }
                        case 2:
                            {
                                if (!Loadedbls) // ONGLET LIGNE DE LIVRAISON
                                {
                                    if (this == null || Entity == null || IsNew())
                                    {
                                        return;
                                    }

                                    // The cbl and ticket tabs receive the bare invoice id as
                                    // navigation parameter, while the line, note and attachment
                                    // tabs receive a dictionary.
                                    this.GetService<INavigationService>("dxFrameNavigationServicebls").Navigate("cblFacturationView", Entity.cfactureid, this);
                                    Loadedbls = true;
                                }
                                break;
                            }
                        case 3:
                            {
                                if (!Loadedtickets) //ONGLET LIGNE TICKETS
                                {
                                    if (this == null || Entity == null || IsNew())
                                    {
                                        return;
                                    }

                                    this.GetService<INavigationService>("dxFrameNavigationServicetickets").Navigate("cticketFacturationView", Entity.cfactureid, this);
                                    Loadedtickets = true;
                                }
                                break;

                            }
                        case 5:
                            {
                                if (!Loadednote)
                                {
                                    if (this == null || Entity == null || IsNew())
                                    {
                                        return;
                                    }

                                    var nav = this.GetService<INavigationService>("dxFrameNavigationnote");
                                    Dictionary<string, object> sp = new Dictionary<string, object>();
                                    sp.Add("typeid", 3);
                                    sp.Add("documentid", this.Entity.cfactureid);
                                    sp.Add("clientid", this.Entity.clientid);
                                    nav.Navigate("noteView", sp, this);
                                    Loadednote = true;
                                }
                                break;
                            }
                        case 4: //ONGLET PIECE JOINTE
                            {
                                if (!Loadedpiece)
                                {
                                    if (this == null || Entity == null || IsNew())
                                    {
                                        return;
                                    }

                                    var nav = this.GetService<INavigationService>("dxFrameNavigationpiece");
                                    Dictionary<string, object> sp = new Dictionary<string, object>();
                                    sp.Add("typeid", 3);
                                    sp.Add("documentid", this.Entity.cfactureid);
                                    sp.Add("clientid", this.Entity.clientid);
                                    nav.Navigate("piecejointeView", sp, this);
                                    Loadedpiece = true;
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens the mastertransfert window that turns this invoice into an avoir, for saved
        /// invoices whose docavoirid is not positive. The window's view model gets typeid 3,
        /// typetransfertid 6, the invoice, its mode and site and a title, and the header reloads
        /// through Rr_Closed when it closes.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (IsNew()) return;
                if (Entity.docavoirid > 0)
                    return;
                
                var mywind = new mastertransfert();
                var vm = new masterfactViewModel(mywind);
                Dictionary<string, object> finditem = new Dictionary<string, object>();
                finditem.Add("typeid", 3);
                finditem.Add("typetransfertid", 6);
                finditem.Add("documentid", Entity.cfactureid);
                finditem.Add("modeid", Entity.modepieceid);
                finditem.Add("siteid", Entity.siteid);
                finditem.Add("Mytitle", "Transfert Facture N° : " + Entity.cfacturenumero.ToString() + " ---> Avoir");
                vm.getparams(finditem);
                mywind.DataContext = vm;
                mywind.Closed += Rr_Closed;
                mywind.ShowDialog();
                return;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        /// <summary>
        /// Starts at the current user's site, so a new invoice has one before any entity value is
        /// copied in; zero or negative ids stay here but are not written to the entity.
        /// </summary>
        int _Mysiteid=mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if(_Mysiteid>0)
                    Entity.siteid = Mysiteid;
            }
        }
        private site selectedsite;
        public site Selectedsite
        {
            get
            {
                return selectedsite;
            }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        /// <summary>
        /// Loaded only once an entity exists, then cached; reading it before that returns null.
        /// This query is tracked, unlike the untracked list lookups.
        /// </summary>
        List<site> _Lookupsite = null;
        public List<site> Lookupsite
        {
            get {
                if (Entity != null && _Lookupsite == null) _Lookupsite = mycontext.sites.ToList();
                return _Lookupsite; }
            set
            {
                if (_Lookupsite == value) return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }

        /// <summary>
        /// Mirrors Entity.etatfactureid; SaveCore still lets a non-null Selectedetat override it.
        /// </summary>
        int myetatid = 0;
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value) return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatfactureid = Myetatid;
            }
        }
        /// <summary>
        /// Only positive ids reach the entity, so setting 0 keeps the stored typeimpressionid.
        /// </summary>
        int _Mytypeimpressionid;
        public int Mytypeimpressionid
        {
            get { return _Mytypeimpressionid; }
            set
            {
                if (_Mytypeimpressionid == value) return;
                _Mytypeimpressionid = value;
                this.RaisePropertyChanged(x => x.Mytypeimpressionid);
                if (_Mytypeimpressionid > 0)
                    Entity.typeimpressionid = Mytypeimpressionid;
            }
        }
        /// <summary>
        /// A positive invoice type is written to the entity and, when Selectedtypefacture names a
        /// modeid found in Lookupmode, Mymodeid switches to that mode. The mode switch uses
        /// whatever Selectedtypefacture currently holds; 0 changes neither the entity nor the mode.
        /// </summary>
        int _Mytypefactureid;
        public int Mytypefactureid
        {
            get { return _Mytypefactureid; }
            set
            {
                if (_Mytypefactureid == value) return;
                _Mytypefactureid = value;
                this.RaisePropertyChanged(x => x.Mytypefactureid);
                if (_Mytypefactureid > 0)
                {
                    Entity.typefactureid = Mytypefactureid;
                    try
                    {
                        if (Selectedtypefacture != null && Selectedtypefacture.modeid > 0)
                        {
                            var md = Lookupmode.Entities.Where(x => x.modepieceid == Selectedtypefacture.modeid).FirstOrDefault();
                            if (md != null)
                            {
                                Mymodeid = md.modepieceid;
                                this.RaisePropertyChanged(x => x.Mymodeid);
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
            }
        }
        private typefacture selectedtypefacture;

        public typefacture Selectedtypefacture
        {
            get
            {
                return selectedtypefacture;
            }
            set
            {
                if (selectedtypefacture == value)
                    return;
                selectedtypefacture = value;
                this.RaisePropertyChanged(x => x.Selectedtypefacture);
            }
        }
        private typeimpression selectedtypeimpression;

        public typeimpression Selectedtypeimpression
        {
            get
            {
                return selectedtypeimpression;
            }
            set
            {
                if (selectedtypeimpression == value)
                    return;
                selectedtypeimpression = value;
                this.RaisePropertyChanged(x => x.Selectedtypeimpression);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises the change and writes to the entity even for
        /// an unchanged value; it needs Entity to be set.
        /// </summary>
        string mydescription;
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
                Entity.description = Mydescription;
            }
        }
        /// <summary>
        /// Writes through to Entity.modepieceid; the lines are repriced for the new mode only when
        /// OnEntityChanged later finds it differs from ancienmodeid. Set by the user, by
        /// Selectedclient on a new invoice, and by Mytypefactureid.
        /// </summary>
        int mymodeid = 0;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        /// <summary>
        /// Kept in the view model only; unlike the other My* setters it writes nothing into the
        /// entity.
        /// </summary>
        int myagencebid = 0;
        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                if (myagencebid == value) return;
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
            }
        }
        /// <summary>
        /// Client solde shown in the form, filled by the Myclientid setter and by myrefresh from an
        /// untracked read of the client row.
        /// </summary>
        decimal _MySolde = 0;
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
        decimal _MyEcheance = 0;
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

        System.Nullable<int>myemployeeid = 0;
        public System.Nullable<int> Myemployeeid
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
        /// Writes the client into the entity, then reloads that client untracked to set
        /// Selectedclient, MySolde and MyEcheance; zero or less clears Selectedclient. On a new
        /// invoice with Myemployeeid still null, the client's employeeid is copied. Setting
        /// Selectedclient here also applies its other defaults through that setter.
        /// </summary>
        long myclientid = 0;
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    if (Myclientid > 0)
                    {
                        var myclt = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (myclt != null)
                        {
                            Selectedclient = myclt;
                            MySolde = myclt.solde;
                            this.RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = myclt.echeance;
                            this.RaisePropertyChanged(x => x.MyEcheance);
                            if(IsNew())
                            {
                                if (Myemployeeid == null)
                                {
                                    if (myclt.employeeid!=null)
                                    {
                                        Myemployeeid = myclt.employeeid;
                                        this.RaisePropertyChanged(x => x.Myemployeeid);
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
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Receives a row from an asynchronous DevExpress grid source, which wraps rows in a
        /// thread-safe proxy; the underlying client is unwrapped from OriginalRow into
        /// Selectedclient. Any other non-null type fails the cast, and the exception leaves this
        /// setter.
        /// </summary>
        object selectedclient2;
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }
                this.RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    var ll = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (ll.OriginalRow != null)
                    {
                        
                        Selectedclient = (Galvalia.Model.client)ll.OriginalRow;
                    }
                    else
                    {
                        Selectedclient = null;
                    }
                }
                else
                {
                    if (Selectedclient != value)
                        Selectedclient = null;
                }
            }
        }
        /// <summary>
        /// On a new invoice, picking a client applies its defaults: its employeeid, its modepieceid
        /// while Mytypefactureid is 1 or less, its tauxrs or the company's when the client's is not
        /// positive, and its modalitereglementid. Saved invoices keep their values; SaveCore copies
        /// the client id into the entity.
        /// </summary>
        Galvalia.Model.client selectedclient;
        public Galvalia.Model.client Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                if (Selectedclient != null && IsNew())
                {
                    if (Selectedclient.employeeid != null)
                    {
                        this.Myemployeeid = Selectedclient.employeeid;
                        this.RaisePropertyChanged(x => x.Myemployeeid);
                    }
                }
                this.RaisePropertyChanged(x => x.Selectedclient);
                if (IsNew() && Selectedclient != null)
                {
                    if (Mytypefactureid <= 1)
                    {
                        if (Selectedclient.modepieceid != null)
                        {
                            Mymodeid = Selectedclient.modepieceid.Value;
                            this.RaisePropertyChanged(x => x.Mymodeid);
                        }
                    }
                    var rr = Selectedclient.tauxrs;
                    Entity.tauxrs = rr > 0 ? rr : mydbinit.mysociete.tauxrs;
                    Mymodalitereglementid = Selectedclient.modalitereglementid;
                }
            }
        }
        private agenceb selectedagenceb;

        public agenceb Selectedagenceb
        {
            get
            {
                return selectedagenceb;
            }
            set
            {
                if (selectedagenceb == value)
                    return;
                selectedagenceb = value;
                this.RaisePropertyChanged(x => x.Selectedagenceb);
            }
        }

        /// <summary>
        /// Set by the view or by getproduitbyid; SaveCore copies its id and reads its istimbre,
        /// avsurimpot and retenuetva, and getproduitbyid reads its istva and istaxe flags.
        /// </summary>
        private modepiece selectedmode;
        public modepiece Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);

            }
        }

        
        private defaultconfig selectedcondition;

        public defaultconfig Selectedcondition
        {
            get
            {
                return selectedcondition;
            }
            set
            {
                if (selectedcondition == value)
                    return;
                selectedcondition = value;
                this.RaisePropertyChanged(x => x.Selectedcondition);
            }
        }
        
        private etatfacture selectedetat;

        public etatfacture Selectedetat
        {
            get
            {
                return selectedetat;
            }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        /// <summary>
        /// Same lazy, entity-dependent and tracked caching as Lookupsite.
        /// </summary>
        List<typeimpression> _Lookuptypeimpression = null;
        public List<typeimpression> Lookuptypeimpression
        {
            get {
                if (Entity != null && _Lookuptypeimpression == null) _Lookuptypeimpression = mycontext.typeimpressions.ToList();
                return _Lookuptypeimpression;
            }
            set
            {
                if (_Lookuptypeimpression == value) return;
                _Lookuptypeimpression = value;
                this.RaisePropertyChanged(x => x.Lookuptypeimpression);
            }
        }
        /// <summary>
        /// Same lazy, entity-dependent and tracked caching as Lookupsite.
        /// </summary>
        List<typefacture> _Lookuptype = null;
        public List<typefacture> Lookuptype
        {
            get {
                if (Entity != null && _Lookuptype == null)
                    _Lookuptype = mycontext.typefactures.ToList();
                return _Lookuptype; }
            set
            {
                if (_Lookuptype == value) return;
                _Lookuptype = value;
                this.RaisePropertyChanged(x => x.Lookuptype);
            }
        }
        private employee selectedemployee;

        public employee Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set
            {
                if (selectedemployee == value)
                    return;
                selectedemployee = value;
                this.RaisePropertyChanged(x => x.Selectedemployee);
            }
        }


        
        public IEntitiesViewModel<Galvalia.Model.employee> Lookupemployees
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupemployees, x => x.employees);
            }
        }

        /// <summary>
        /// Besides feeding the mode picker, this is searched by the Mytypefactureid setter to find
        /// the mode of the chosen invoice type.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modepieces);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.etatfacture> Lookupetat
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.Lookupetat, x => x.etatfactures);
            }
        }
        
        /// <summary>
        /// Clients projected through client.GetclientInfo and sorted by nom; SaveCore searches this
        /// to resync Selectedclient with Myclientid.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients
        {
            get
            {
                return this.GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients, x => Galvalia.Model.client.GetclientInfo(x,false).OrderBy(v=>v.nom));
            }
        }

        /// <summary>
        /// Opens a tab chosen by the string argument: a new product, client or invoice, or the
        /// invoice numbered one above or below this one. Does nothing when isdbcompta is set. Each
        /// new view model uses its parent's unit of work, and new-document tabs get an id made of a
        /// prefix and the current long date; errors appear in a message box.
        /// </summary>
        public void CreateDocument(Object arg)
        {
            try
            {
                if (mydbinit.isdbcompta)
                    return;
                string newuuid = "produitViewNew";
                var ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                switch (arg)
                {
                    case "produit":
                        {
                            ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                            {
                                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            newuuid = "produitViewNew" + DateTime.Now.ToLongDateString();
                            var model = ProduitViewModel.Create(unitOfWorkFactory: null, ii, newuuid);
                            model.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView() { DataContext = model }, "Nouveau Produit", newuuid));
                            break;
                        }
                    case "client":
                        {
                            ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                            {
                                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            newuuid = "clientViewNew" + DateTime.Now.ToLongDateString();
                            var model = clientViewModel.Create(unitOfWorkFactory: null, ii, newuuid);
                            model.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.clientView() { DataContext = model }, "Nouveau Client", newuuid));
                            break;
                        }
                    case "cfacture":
                        {
                            // The current tab is closed before the new invoice tab opens; for
                            // product and client it stays open and becomes the parent of the new
                            // view model.
                            MyClose();
                            ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                            {
                                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            newuuid = "cfactureViewNew" + DateTime.Now.ToLongDateString();
                            var model = cfactureViewModel.Create(unitOfWorkFactory: null, ii, newuuid);
                            model.ParentViewModel = this;
                            // saisiegridrow chooses between cfacturewindowView, which takes the
                            // model in its constructor, and the standard cfactureView.
                            if (mydbinit.saisiegridrow)
                            {
                                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.cfacturewindowView(model) { DataContext = model }, "Nouveau Facture Vente", newuuid));
                            }
                            else
                            {
                                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.cfactureView() { DataContext = model }, "Nouveau Facture Vente", newuuid));
                            }
                            break;
                        }
                    case "next":
                        {
                            if (IsNew()) return;
                            // Next and previous look for the invoice numbered one more or one less
                            // in the same year and site; a gap in the numbering stops navigation.
                            // The new tab is keyed by the found invoice id, replaces this one and
                            // inherits this tab's parent view model.
                            var sp = mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Date.Year == Entity.cfacturedate.Date.Year && x.siteid == Entity.siteid && x.cfacturenumero == (Entity.cfacturenumero + 1)).FirstOrDefault();
                            if (sp == null) return;
                            newuuid = string.Format("cfacture {0}", sp.cfactureid);
                            this.MyClose();
                            ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                            {
                                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                                UnitOfWorkFactory = null,
                                PrimaryKey = sp.cfactureid,
                                IsSharedTreeRoot = false
                            };
                            var model = cfactureViewModel.Create(unitOfWorkFactory: null, ii, newuuid);
                            model.ParentViewModel = this.ParentViewModel;
                            if (mydbinit.saisiegridrow)
                            {
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cfacturewindowView(model) { DataContext = model }, string.Format("Facture CLient {0}", sp.cfacturenumero), newuuid));
                                return;
                            }
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cfactureView() { DataContext = model }, string.Format("Facture CLient {0}", sp.cfacturenumero), newuuid));
                            break;
                        }
                    case "previous":
                        {
                            if (IsNew()) return;
                            var sp = mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Year == Entity.cfacturedate.Year && x.siteid == Entity.siteid && x.cfacturenumero == (Entity.cfacturenumero - 1)).FirstOrDefault();
                            if (sp == null) return;
                            newuuid = string.Format("cfacture {0}", sp.cfactureid);
                            this.MyClose();
                            ii = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                            {
                                UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.UseParent
,
                                UnitOfWorkFactory = null,
                                PrimaryKey = sp.cfactureid,
                                IsSharedTreeRoot = false
                            };
                            var model = cfactureViewModel.Create(unitOfWorkFactory: null, ii, newuuid);
                            model.ParentViewModel = this.ParentViewModel;
                            if (mydbinit.saisiegridrow)
                            {
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cfacturewindowView(model) { DataContext = model }, string.Format("Facture CLient {0}", sp.cfacturenumero), newuuid));
                            }
                            else
                            {
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cfactureView() { DataContext = model }, string.Format("Facture CLient {0}", sp.cfacturenumero), newuuid));
                            }
                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints according to the string parameter: cfacture, blfacture or Retenue; other values,
        /// a null parameter or a missing entity do nothing, and errors appear in a message box.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (this.Entity != null)
                {
                    string myparam = obj as String;
                    if (myparam != null)
                    {
                        switch (myparam)
                        {
                            case "cfacture":
                                {
                                    // For cfacture the agenceb row is reloaded from the invoice's
                                    // agencebid each time, so a previous selection is replaced or
                                    // cleared.
                                    if (this.Entity.agencebid != null)
                                    {
                                        var idag = this.Entity.agencebid;
                                        Selectedagenceb = mycontext.agencebs.Where(x => x.agencebid == idag).FirstOrDefault();
                                    }
                                    else
                                        Selectedagenceb = null;
                                    if (Selectedagenceb != null)
                                    {
                                        mycalcul.PrintMycfacture(Entity, mydbinit.ISPrintcfactgroupe && Entity.cblid != null, false, false, false, Selectedagenceb);
                                    }
                                    else
                                    {
                                        // Without an agenceb, grouping is on when
                                        // modegroupecfacture is positive, or when
                                        // ISPrintcfactgroupe is set and the invoice has a cblid or
                                        // cticketid; with an agenceb only ISPrintcfactgroupe and
                                        // cblid count.
                                        var isgroupe = mydbinit.modegroupecfacture > 0 || (mydbinit.ISPrintcfactgroupe && (Entity.cblid != null || Entity.cticketid != null));
                                        mycalcul.PrintMycfacture(Entity, isgroupe, false, false, false);
                                    }
                                    break;
                                }
                            case "blfacture":
                                {                                    
                                    // blfacture uses whatever agenceb is currently selected,
                                    // without reloading it, and passes true as the third argument
                                    // to PrintMycfacture.
                                    if (Selectedagenceb != null)
                                    {
                                        mycalcul.PrintMycfacture(Entity, mydbinit.ISPrintcfactgroupe && Entity.cblid != null, true, false, false, Selectedagenceb);
                                    }
                                    else
                                    {
                                        mycalcul.PrintMycfacture(Entity,mydbinit.ISPrintcfactgroupe && Entity.cblid != null, true);
                                    }
                                    break;
                                }
                            case "Retenue":
                                {
                                    mycalcul.PrintMyCfretenue(Entity);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


    }
}
