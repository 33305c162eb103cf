/*
 * Edits one ccommande record through the generic single-object base. Mirror properties such as
 * Myclientid, Mymodeid and Mysiteid copy user choices into Entity, and SaveCore validates them
 * before saving. Detail lines in table detccs are priced in memory by getproduitbyid from product,
 * client, promotion and tariff data. addrowdet or editrowdet then writes them, and they are
 * reloaded into Listedets. Bulk commands and the recalcul methods rewrite every line of the order
 * with raw SQL inside one transaction, then call myrefresh to save and reload Entity.
 * OnEntityChanged compares the remembered mode, client and site with the reloaded ones and starts
 * the matching recalculation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;


using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using DevExpress.Data;
using Galvalia.Views;
using Galvalia.Common;

using System.Data;
using DevExpress.Xpf.Core;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels {
    /// <summary>
    /// The base works on the ccommandes collection of the department unit of work with Int64 keys.
    /// The constructor passes ccommandenumero to it as the second selector.
    /// </summary>
    public class ccommandeViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.ccommande, System.Int64, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> {

        public WindowState WindowState { get; set; }
        [Command]
        public void Print() { 
        
                  
 
        
        }
        
        /// <summary>
        /// Instances are built through ViewModelSource.Create. It generates a runtime subclass in
        /// which [Command] methods are exposed as commands and virtual members such as TileEdit and
        /// EditOrder can be extended. docid and typeid are forwarded unchanged to the constructor.
        /// </summary>
        public static ccommandeViewModel Create(
            IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, int? typeid = null)
        {
            return ViewModelSource.Create(() => new ccommandeViewModel(unitOfWorkFactory, parametre, docid, typeid));
        }

        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory(). Mytypeid is stored
        /// first because OnEntityChanged and the Mytypecommandeid getter read it for new orders to
        /// preset the order type.
        /// </summary>
        protected ccommandeViewModel(
            IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, int? typeid = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ccommandes, x => x.ccommandenumero) {
            Mytypeid = typeid;
            OnParameterChanged(parametre);
            Docid = docid;
            // The HT margin is shown only when margins are enabled in mydbinit and the user either
            // has the literal login "Admin" or holds the showmargeht right. For example, showmarge
            // true with login "Admin" and the right false still shows it. The TTC margin below has
            // no Admin bypass and needs the showmargettc right.
            Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login == "Admin" || mydbinit.CurrentUserdroit.showmargeht);
            this.RaisePropertyChanged(vm => vm.Showmargeht);
            Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
            this.RaisePropertyChanged(vm => vm.Showmargettc);
        }
        /// <summary>
        /// Saves and reloads Entity by its key, like myrefresh, but leaves ancienmodeid as it is.
        /// The mode comparison in OnEntityChanged and recalculdet therefore still sees the
        /// previously remembered mode. Any exception is ignored.
        /// </summary>
        public void reload()
        {
            try
            {
                base.OnEntitySaved((Entity).ccommandeid, Entity, false);

                        base.LoadEntityByKey((Entity).ccommandeid);
                
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Last product chosen by getproduitbyid. addrowdet uses it, rather than the row's own
        /// produitid, to look for an existing line to merge quantities into.
        /// </summary>
        public Galvalia.Model.produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Starts at the site configured in mydbinit.mysite and is overwritten by OnEntityChanged
        /// with the order's siteid.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        private bool _Mystate = true;
        private bool _Showtypecommande = true;
        
        /// <summary>
        /// Read once when the view model is constructed, so a right changed later is not seen by
        /// this instance. Used only in the Nochangeclient rule in OnEntityChanged.
        /// </summary>
        bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");

        /// <summary>
        /// Opens the product history dialog for a product of the lookup list, scoped to this order,
        /// its client and typeid 1. A null id, or an id not present in LookUpproduits such as a
        /// product without isvente, does nothing. Any exception is ignored.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                if (prid == null )
                    return;
                 Galvalia.Model.produitsview produitsview = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (produitsview == null)
                    return;
                historiqueproduitView historiqueproduitView = new historiqueproduitView(null);
                Dictionary<String, object> p = new Dictionary<String, object>();
                p.Add("documentid", (Entity).ccommandeid);
                p.Add("typeid", 1);
                p.Add("Mytitle", "Historique Vente : " + produitsview.produitlibelle);
                p.Add("prodid", prid);
                p.Add("clientid", Myclientid);
                historiqueproduitView.getparams(p);
                historiqueproduitView.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Writes the current order of Listedets into the ordre column of every line. An empty list
        /// returns at once. Exceptions outside the database block are shown in a message box.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any())
                    return;
                String nomtable = "", idtabled = "";
                nomtable = "detccs";
                idtabled = "detccid";
                using (var db = new departmentContext())
                {
                    try
                    {
                        // cmp counts down from the line count, so with three lines the first
                        // receives ordre 3, the second 2 and the last 1. remplirgriddet sorts by
                        // ordre descending, so the reloaded grid keeps the list's current order.
                        int cmp = Listedets.Count;
                        // All updates share one transaction, so any failing statement rolls back
                        // every ordre change. The grid is still reloaded afterwards from the
                        // unchanged data.
                        db.Database.BeginTransaction();
                        foreach (var ta in Listedets)
                        {
                            // Table and column names are fixed strings concatenated into the
                            // command text. ExecuteSqlRaw sends the values for {0} and {1} as
                            // database parameters.
                            db.Database.ExecuteSqlRaw("update " + nomtable + " set ordre={0} where " + idtabled + "={1} ", cmp, ta.id);
                            cmp--;
                        }
                        db.Database.CommitTransaction();
                    }

                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private long? _Myproduitid;
        /// <summary>
        /// Product id of the line being entered, set by getproduitbyid and setproduitbycode.
        /// Assigning the same value raises no notification.
        /// </summary>
        public long? Myproduitid { get
            {
                return _Myproduitid;
            }
            set {
                if (_Myproduitid == value)
                    return;
                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }

        private bool _Isedit;
        /// <summary>
        /// The getter recomputes the flag from IsNew() on every read, so a value given to the
        /// setter lasts only until the next read. OnEntityChanged sets it and raises the
        /// notification after each load.
        /// </summary>
        public bool Isedit
        {
            get
            {
                 _Isedit = !IsNew();
                return _Isedit;
            }

            set {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }
        /// <summary>
        /// Set by each VerifPromo call and read by getproduitbyid right after it, to decide whether
        /// the tariff rules run.
        /// </summary>
        bool iscurentpromo = false;
        /// <summary>
        /// Returns qtestock plus qtestock2 of the first stock row for the product at the current
        /// Mysiteid, for example 8 + 2 = 10. id2 narrows the match to one produit2id only when it
        /// is not null. No row, or an exception, returns 0.
        /// </summary>
        private decimal getstockbyid(long id,long? id2=null)
        {
            try
            {
                var l = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();
                if (l != null)
                    return l.qtestock+l.qtestock2;
            }
            catch (Exception ex)
            { }
            return 0;
     
        }

        /// <summary>
        /// Looks up the quantity-tier remise of a product in tarifproduitdets. A null product
        /// returns 0, and so does any exception.
        /// </summary>
        private decimal Verifremisebyinterval(Galvalia.Model.produitsview SelectedProduct,decimal Myqte)
        {
            Galvalia.Model.tarifproduitdet m;
            try
            {
                if (SelectedProduct == null)
                    return 0;
                 // First choice is a tier whose closed range qte1..qte2 contains the quantity.
                 m = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1<= Myqte && x.qte2>=Myqte).FirstOrDefault();
                if (m != null)
                {
                    return m.remise;
                }

                // When no range contains the quantity, the fallback is the tier with the largest
                // qte1 still at or below it. For example, tiers 1–9 at 5 and 10–49 at 10 with
                // quantity 60 give 10. A quantity below every qte1, such as 0, returns 0.
                m = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1<= Myqte).OrderByDescending(x=>x.qte1).FirstOrDefault();
                if (m != null)
                {
                    return m.remise;
                }
            }
            catch (Exception ex)
            {

            }
            return 0;
        }
        /// <summary>
        /// Returns the promotion remise that applies to the product now, or 0. It also resets and
        /// sets iscurentpromo. An exception returns whatever remise was reached.
        /// </summary>
        private decimal VerifPromo(Galvalia.Model.produitsview SelectedProduct)
        {
            decimal remise = 0;
            iscurentpromo = false;
            try
            {
                if (SelectedProduct == null)
                    return remise;

                // A promotion on the product itself wins over promotion codes. It must be active
                // with a positive remiseduau, and a null start or end date leaves that side of the
                // window open.
                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau > 0
                    && (SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now)
                    && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    remise = SelectedProduct.remiseduau;
                    iscurentpromo = true;
                    return remise;
                }
                // Candidate codes are active, have a positive remiseduau and are valid now, with
                // null dates open-ended. They are tried in the order the query returns them, since
                // no sort is applied, and the first match ends the loop.
                var codepromo = mycontext.codepromos.AsNoTracking()
                    .Where(x => x.promoactif && x.remiseduau>0
                    && (x.datedebut == null || x.datedebut <= DateTime.Now)
                    && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                           
                foreach (Galvalia.Model.codepromo p in codepromo)
                {
                    // A public code applies to every product, whatever its groupe, famille or
                    // sousfamille.
                    if(p.promopublic)
                        {
                        remise = p.remiseduau;
                        iscurentpromo = true;
                        
                        break;
                    }
                    // produit
                    var codepromodet = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == p.codepromoid && x.modeid==0);
                    // Only detail rows of this code with modeid 0 are considered. When the product
                    // has a groupeid, only a group match counts and the famille and sousfamille
                    // tests are not tried. Otherwise famille is tested before sousfamille.
                    if (SelectedProduct.groupeid != null)
                    {
                        
                        if (codepromodet.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault() != null)
                        {
                            remise = p.remiseduau;
                            iscurentpromo = true;
                            
                            break;
                        }
                    }
                    else if (codepromodet.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null)
                    {
                        remise = p.remiseduau;
                        iscurentpromo = true;
                        
                        break;
                    }
                    else if (codepromodet.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null)
                    {
                        remise = p.remiseduau;
                        iscurentpromo = true;

                        break;
                    }


                }
                // Reaching this point without a match leaves remise at 0 and iscurentpromo false.
                return remise;
            }
            catch (Exception ex)
            {

            }
            return remise;
        }
        /// <summary>
        /// Handler for dialogs that change lines. It reloads Entity first, then rebuilds Listedets,
        /// and ignores errors.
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
        /// Opens the line editor for one grid row and passes this view model to it. Closing the
        /// dialog reloads the entity and the lines through Me_Closed. A null row does nothing.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                piecedetaille wf = new piecedetaille(vv, false, null, null, null, null, this);
                wf.Closed += Me_Closed;
                wf.ShowDialog();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Fills an in-memory row for a product id from LookUpproduits with prices, remise, tax
        /// rates, totals, purchase costs and stock. Nothing is written to the database here;
        /// addrowdet or editrowdet does that later. The in modifier only stops the reference from
        /// being reassigned, so the row's properties are still changed.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                Galvalia.Model.produitsview m = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                decimal remise = 0;
                decimal pht = 0;
                decimal pttc = 0;
                int? tarifid = null; 
                if (m != null)
                {
                    // When mydbinit.Istaillecouleur is set, entry goes through the editmultiple
                    // dialog instead and vv is left untouched. Closing that dialog reloads the
                    // entity and the lines.
                    if (mydbinit.Istaillecouleur)
                    {
                        editmultiple re = new editmultiple((Entity).ccommandedate, 1, m.produitid, (Entity).ccommandeid, true, true, Mysiteid, null, 0, m, false);
                        re.Closed += Me_Closed;
                        re.ShowDialog();
                        return;
                    }
                    // Default prices come from the product's sale HT and TTC, which the tariff
                    // branches below may replace.
                    SelectedProduct = m;
                    pht = m.ht_vente;
                    pttc = m.ttc_vente;
                    // This starting discount is client remise plus product remise. A matching
                    // promotion below replaces it.
                    remise = Selectedclient.remise+m.remise_vente;
                    // A positive promotion replaces the starting remise and marks the row ispromo.
                    // That flag later exempts the row from the remise caps in addrowdet and
                    // editrowdet.
                    if (mydbinit.ispromotion)
                    {
                        var promoremise = VerifPromo(m);
                        if (promoremise > 0)
                        {
                            remise = promoremise;
                            vv.ispromo = true;
                        }
                    }
                    // iscurentpromo is reset by each VerifPromo call. When a promotion matched,
                    // only a positive remise lets the tariff rules be skipped.
                    if (!iscurentpromo || remise <= 0)
                    {
                        // The tariff modes are exclusive and are checked in this order. Mode 2
                        // replaces the remise with getremisebyfamille. That method returns 0 when
                        // no rule matches, which drops the starting client plus product remise.
                        if (mydbinit.modemultitarif == 2)
                        {
                            remise = getremisebyfamille(m);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // Mode 1 takes ht, remise and ttc from the produittarifs row of the
                            // client's tarifid. With no tarifid or no row, the product prices and
                            // the starting remise stay.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null)
                            {
                                Galvalia.Model.produittarif jj = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (jj != null)
                                {
                                    pht = jj.ht;
                                    remise = jj.remise;
                                    pttc = jj.ttc;
                                }
                            }
                        }
                        else if (mydbinit.ismultitarif)
                        {
                            // A tarifid above 1 switches to the product's second price set, and
                            // the remise becomes client remise plus remise_vente2. A tarifid of 1
                            // or null keeps the first set.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null && tarifid > 1)
                            {
                                pht = SelectedProduct.ht_vente2;
                                pttc = SelectedProduct.ttc_vente2;
                                remise = Selectedclient.remise+SelectedProduct.remise_vente2;
                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // Interval tiers are looked up for a quantity of 1, the quantity the
                            // row starts with below.
                            remise = Verifremisebyinterval(m, 1);
                        }


                    }
                    // Tax rates are first copied from the product, then cleared below according to
                    // the flags of Selectedmode.
                    vv.dc = m.dcvente;
                    vv.fodec = m.fodecvente;
                    vv.tva = m.tvavente;
                        
                    
                    // There are four cases. Both flags zero all taxes and make TTC equal HT. istva
                    // alone drops tva and keeps dc and fodec. istaxe alone keeps only tva. Neither
                    // flag keeps the TTC already chosen. With HT 100, dc 1, fodec 1 and tva 19 the
                    // cases give 100, 102, 119 and the product or tariff TTC.
                    bool istva = Selectedmode.istva;
                    bool istaxe = Selectedmode.istaxe;
                    if (istva && istaxe)
                    {
                        pttc = pht;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;
                    }
                    else if (istva)
                    {
                        pttc = pht * (1 + (m.fodecvente + m.dcvente) / 100);
                        vv.tva = 0;
                    }
                    else if (istaxe)
                    {
                        pttc = pht * (1 + m.tvavente / 100);
                        vv.fodec = 0;
                        vv.dc = 0;
                    }


                    // The product id is published to Myproduitid before being copied into the row.
                    Myproduitid = m.produitid;
                    vv.produitid = Myproduitid==null? null : Myproduitid;
                    vv.libelle = m.produitlibelle;
                    vv.code = m.produitcode;
                    vv.reference = m.reference;
                    vv.prixht = pht;
                    
                    vv.remise = remise;
                    // A freshly picked product always starts at quantity 1 with no second remise,
                    // so each total equals the unit value.
                    vv.remise2 = 0;
                    vv.prixttc =pttc;
                    vv.taxefamilleid = m.taxefamilleid;
                    vv.qte = 1;
                    vv.totalht = pht;
                    // Net HT applies only the first remise. Net TTC then adds dc plus fodec and
                    // finally tva. Example: HT 100, remise 10, dc 1, fodec 1 and tva 19 give 90
                    // net HT and 90 × 1.02 × 1.19 = 109.242 net TTC, which also becomes the net
                    // unit TTC.
                    vv.totalhtnet = pht*(1-remise/100) ;
                    vv.totalttc = pttc;
                    vv.totalttcnet = pht*(1-remise/100)*(1+(vv.dc+vv.fodec)/100) * (1 + vv.tva / 100);
                    vv.prixttcnet = vv.totalttcnet;
                    // Purchase HT uses cout_revient when typeproduitid is 3. Otherwise it uses
                    // dernachat when positive, or else ht_achat less remise_achat, and then adds
                    // dcachat plus fodecachat. Example: ht_achat 50, remise_achat 10, dernachat 0,
                    // dcachat 1 and fodecachat 1 give 45 × 1.02 = 45.9.
                    decimal pht2 = (m.typeproduitid==3? m.cout_revient : (m.dernachat > 0 ? m.dernachat : ((m.ht_achat * (1 - m.remise_achat / 100))))) * (1 + (m.dcachat + m.fodecachat) / 100);
                    // Purchase TTC uses the same base and also applies tvaachat. The example above
                    // with tvaachat 19 gives 45.9 × 1.19 = 54.621.
                    decimal pttc2 = m.typeproduitid == 3 ? m.cout_revient * (1 + (m.dcachat + m.fodecachat) / 100) * (1 + m.tvaachat/ 100) : (m.dernachat > 0 ? m.dernachat : m.ht_achat * (1 - m.remise_achat / 100)) * (1 + (m.dcachat + m.fodecachat) / 100) * (1 + m.tvaachat / 100);
                    vv.htachat = pht2;
                
                   
                    vv.ttcachat = pttc2 ;
                    
                    // Stock is read for the current Mysiteid with no second product id, so any
                    // produit2id row of that product matches and the first row found is used.
                    vv.qtestock = getstockbyid(m.produitid);
                }
                else
                {
                    // When no product has that id, every field of the row is reset so the grid
                    // shows an empty line, and Myproduitid becomes null.
                    Myproduitid =null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht =0;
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
        /// Resolves a typed code to a product id. An empty or null code clears Myproduitid. Any
        /// exception is ignored.
        /// </summary>
        public void setproduitbycode(String code)
        {
            try
            {
                if (String.IsNullOrEmpty(code))
                {
                    Myproduitid =null;
                   
                    return;
                }
                
                Int64 result;
                // A code that parses as a 64-bit integer can also match by produitid. For example,
                // "123" can find product 123 even when no code, reference or barcode2 equals it.
                bool conversionResult = Int64.TryParse(code, out result);

                // The comparison ignores case, and products are searched in produitcode order.
                // When several products match on different fields, the one with the lowest code
                // wins. No match leaves Myproduitid unchanged.
                Galvalia.Model.produitsview m = LookUpproduits.Where(x =>x.produitcode.ToLower()==code.ToLower() 
                || (x.reference!=null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (conversionResult && x.produitid==result)).FirstOrDefault();
                if (m != null)
                {

                    Myproduitid = m.produitid;
                }
            }
            catch (Exception ex)
            {
            }
        }
        System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;
        /// <summary>
        /// On first read, loads the sale products (isvente) ordered by produitcode without
        /// tracking. Later reads reuse this cached list until remplirproduit or the setter replaces
        /// it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x=>x.isvente).OrderBy(v=>v.produitcode));
                }
                return _LookUpproduits;
            }
            set {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);


            }

        }

        /// <summary>
        /// Runs a new query of the sale product list and notifies bindings, so products created or
        /// changed since the first load become selectable.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x=>x.isvente).OrderBy(v=>v.produitcode));
         this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds Listedets from the detccviews rows of this order, highest ordre first,
        /// converted by Detailvente.GetInfocc with the configured display mode. The list is first
        /// replaced by an empty one, so a new order or a failing query leaves the grid empty.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                
                    Listedets = new System.Collections.ObjectModel.ObservableCollection<Detailvente>();
                    if (IsNew())
                        return;
                    
                    Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocc(mycontext.detccviews.AsNoTracking().Where(x => x.documentid == (Entity).ccommandeid).OrderByDescending(x=>x.ordre),mydbinit.modeaffichedetdocument));
                    
                
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Deletes one line, with both the order id and the line id in the condition, so an id from
        /// another order deletes nothing. A failed delete is rolled back without a message. The
        /// grid and the entity are reloaded either way.
        /// </summary>
        public void deleterowdet(long id)
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        db.Database.ExecuteSqlRaw("delete from detccs where ccommandeid={0} and detccid={1}", (Entity).ccommandeid, id);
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
            catch (Exception ex)
            {
            }

        }
        
        /// <summary>
        /// Stores an in-memory row as a new detccs line. It first applies the remise caps and may
        /// merge the row into an existing line of the same product. Any exception is ignored.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try {
                // verif plafon remise
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    // Caps apply only to rows that are not promotions and have a remise strictly
                    // between 0 and 100, so a remise of 100 is never capped. Product remise_max,
                    // client plafonremise and user plafonremise are checked in that order, and a
                    // cap of 0 is ignored. The first cap below the remise shows a warning and
                    // nothing is saved; for example, remise 15 with remise_max 10 stops here.
                    Galvalia.Model.produitsview m = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (m.remise_max > 0 && m.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + m.remise_max.ToString("0.###"));
                        return;
                    }
                    if (
                           Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (

                          mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
                // Merging is active when isregroupeqte is set and moderegroupeqte is not 2. Only
                // saved lines, those with a non-null id, of SelectedProduct are candidates.
                // Answering anything but Yes reloads the grid and drops the pending row.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {
                    Detailvente tt = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (tt != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", System.Windows.MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }
                        // The quantities are added and the totals are recomputed with both
                        // remises. Example: an existing line with qte 2, prixht 50, remise 10 and
                        // remise2 0, plus an incoming qte 3, becomes qte 5, totalht 250 and
                        // totalhtnet 225.
                        tt.qte += rr.qte;
                        tt.totalht = tt.qte * tt.prixht;
                        tt.totalhtnet = tt.totalht * (1 - tt.remise / 100) * (1 - tt.remise2 / 100);
                        tt.totalttc = tt.prixttc * tt.qte;
                        tt.totalttcnet = tt.totalttc * (1 - tt.remise / 100) * (1 - tt.remise2 / 100);
                        tt.prixttcnet = tt.prixttc * (1 - tt.remise / 100) * (1 - tt.remise2 / 100);
                        // editrowdet stores the merged line, then the grid is reloaded. The
                        // incoming row rr itself is never inserted.
                        editrowdet(tt);
                        remplirgriddet();
                        return;
                    }

                }
               
                {
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            // Tax amounts are derived from net HT, and tva is charged on net HT
                            // plus dc and fodec. Example: totalhtnet 90, dc 1, fodec 1 and tva 19
                            // give vtva 90 × 1.02 × 0.19 = 17.442, and vtaxe1 and vtaxe2 of 0.9
                            // each.
                            decimal v = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                            decimal vdc = rr.totalhtnet * (rr.dc / 100);
                            decimal vfodec = rr.totalhtnet * (rr.fodec / 100);
                            // Listedets is sorted by ordre descending, so its first line holds the
                            // highest ordre. The new line gets that value plus 1 and appears on
                            // top. An empty grid starts at 1.
                            Detailvente yy = Listedets.FirstOrDefault();
                            int cpm = 1;
                            if (yy != null)
                            {
                                cpm = yy.ordre + 1;
                            }
                            // produitid.Value requires a product, so a row without one throws here
                            // and the inner catch skips the insert. siteid comes from Mysiteid,
                            // and date and modestock come from the order.
                            db.detccs.Add(new detcc()
                            {
                                ccommandeid = (Entity).ccommandeid,
                                produitid = rr.produitid.Value,
                                produit2id=rr.produit2id,
                                taxefamilleid = rr.taxefamilleid,
                                qte = rr.qte,
                                ht = rr.prixht,
                                ttc = rr.prixttc,
                                totalht = rr.totalht,
                                totalhtnet = rr.totalhtnet,
                                totalttc = rr.totalttc,
                                totalttcnet = rr.totalttcnet,
                                remise=rr.remise,remise2=rr.remise2,
                                tva = rr.tva,
                                
                                vtva = v,
                                taxe1 = rr.dc,
                                vtaxe1 = vdc,
                                taxe2 = rr.fodec,
                                vtaxe2 = vfodec,
                                siteid=Mysiteid,
                                date = (Entity).ccommandedate,
                                description = rr.description,
                                descriptiontechnique = rr.descriptiontechnique,
                                ordre=cpm,
                                prodid=rr.prodid,
                                ttcachat=rr.ttcachat,
                                htachat=rr.htachat,
                                modestock=(Entity).modestock,
                                
                            });

                            // The line is saved on its own context. Listedets and Entity are
                            // reloaded afterwards, including when the insert failed.
                            db.SaveChanges();
                        }


                        catch (Exception ex)
                        {
                        }
                    }

                    remplirgriddet();
                    myrefresh();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Updates the stored line that matches rr.id within this order, using the in-memory row
        /// and the same cap rules as addrowdet. Only Entity is reloaded afterwards, and the grid
        /// keeps rr as edited. A line that is not found, such as an unsaved row with a null id,
        /// changes nothing.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try {

                if (!rr.ispromo && rr.remise >0 && rr.remise < 100)
                {
                    Galvalia.Model.produitsview m = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (m.remise_max > 0 && m.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + m.remise_max.ToString("0.###"));
                        return;
                    }
                    if (
                           Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (

                          mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
             
                {
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            // Tax amounts are re-derived from net HT with the same formulas as in
                            // addrowdet.
                            decimal v = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                            decimal vdc = rr.totalhtnet * (rr.dc / 100);
                            decimal vfodec = rr.totalhtnet * (rr.fodec / 100);

                            detcc bb = db.detccs.Where(x => x.detccid == rr.id && x.ccommandeid == (Entity).ccommandeid).FirstOrDefault();
                            if (bb != null)
                            {
                                bb.vtva = v;
                                bb.vtaxe1 = vdc;
                                bb.vtaxe2 = vfodec;
                                bb.qte = rr.qte;
                                bb.ht = rr.prixht;
                                bb.ttc = rr.prixttc;
                                bb.totalht = rr.totalht;
                                bb.totalhtnet = rr.totalhtnet;
                                bb.totalttc = rr.totalttc;
                                bb.totalttcnet = rr.totalttcnet;
                                bb.ttcnet = rr.prixttcnet;
                                bb.remise = rr.remise;
                                bb.remise2 = rr.remise2;
                                bb.description=rr.description;
                                // Setting the state to Modified makes SaveChanges write every
                                // mapped column of the row, not only the ones assigned above.
                                db.detccs.Attach(bb);
                                db.Entry(bb).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                        }


                        catch (Exception ex)
                        {
                        }
                    }
                    myrefresh();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Lines shown in the grid, highest ordre first. remplirgriddet replaces the whole
        /// collection, and only a different instance raises a notification.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                {
                    return;
                }
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
            }
        ObservableCollection<Detailvente> _Listedets;
        /// <summary>
        /// Order type passed at creation. It presets the type of new orders and is passed on when
        /// CreateDocument opens another new order.
        /// </summary>
        int? Mytypeid;
        /// <summary>
        /// Returns the rule remise for a product from tarifclientdets, or 0 when nothing matches or
        /// an exception occurs.
        /// </summary>
        private decimal getremisebyfamille(Galvalia.Model.produitsview prr)
        {
            try
            {
                if (mydbinit.modemultitarif == 3)
                {
                    int? categcltid = null;
                    if (Selectedclient != null && Selectedclient.clientcategorieid != null)
                        categcltid = Selectedclient.clientcategorieid;

                    // Mode 3 first looks for a rule of the client's category, sousfamille before
                    // famille. Without a client, the category used is null.
                    Galvalia.Model.tarifclientdet ii = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientcategorieid == categcltid &&  x.sousfamilleid == prr.sousfamilleid).FirstOrDefault();
                    if (ii != null)
                    {
                        return ii.remise;
                    }
                    ii = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientcategorieid == categcltid &&  x.familleid == prr.familleid).FirstOrDefault();
                    if (ii != null)
                    {
                        return ii.remise;
                    }
                    
                }
                // Client-specific rules, sousfamille before famille, apply in every mode. In mode
                // 3 they are reached only when no category rule matched.
                Galvalia.Model.tarifclientdet k = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();
                if (k != null)
                {
                    return k.remise;
                }
                k = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
                if (k != null)
                {
                    return k.remise;
                }
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        /// <summary>
        /// After confirmation, gives every line of the order the remise from getremisebyfamille and
        /// rewrites its net amounts. A "No" answer stops. Errors are shown in a message box.
        /// </summary>
        [Command]
        public void Updateremise()
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous appliquer remise/categorie", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                decimal ht, v, t1, t2, vt1, vt2, t, ttc, pttc,tva;
                ht = 0;
                t1 = 0;
                t2 = 0;
                t = 0;
                ttc = 0;
                vt1 = 0;
                vt2 = 0;
                pttc = 0;
                tva = 0;
                // Lines are read without tracking and changed only in memory. The database is
                // updated by the explicit SQL below.
                List<detcc> ls = mycontext.detccs.AsNoTracking().Where(x => x.ccommandeid == (Entity).ccommandeid).ToList();
                // The whole produitsviews set is loaded once, not only sale products, and searched
                // in memory for each line.
                List<Galvalia.Model.produitsview> ls2 = mycontext.produitsviews.ToList();
                foreach (var dd in ls)
                {
                    // Lines at remise 100 keep their remise and amounts. The others get the rule
                    // remise, which may be 0 and so remove an existing remise.
                    if (dd.remise == 100)
                        continue;
                    Galvalia.Model.produitsview ff = ls2.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                    if (ff != null)
                    {
                        decimal remise2 = getremisebyfamille(ff);
                        dd.remise = remise2;
                    }
                }
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        foreach (var dd in ls)
                        {
                            if (dd.remise == 100)
                                continue;
                            var ff = ls2.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                            if (ff == null)
                                continue;
                            
                            t = dd.remise;
                            t1 = dd.taxe1;
                            t2 = dd.taxe2;
                            ht = dd.ht;
                            pttc = dd.ttc;


                            // Only the first remise is applied here. Example: ht 100, qte 2,
                            // remise 10, taxe1 1, taxe2 1 and tva 19 give totalhtnet 180, vtaxe1
                            // and vtaxe2 of 1.8 each, vtva 183.6 × 0.19 = 34.884 and totalttcnet
                            // 183.6 × 1.19 = 218.484.
                            dd.totalht = ht * dd.qte;
                            dd.totalhtnet = dd.totalht * (1 - dd.remise / 100);
                            vt1 = dd.totalhtnet * t1 / 100;
                            var vt = dd.totalhtnet;
                            vt2 = vt * t2 / 100;
                            vt = vt * (1 + t2 / 100 + t1 / 100);
                            tva = dd.tva;
                            v = vt * tva / 100;
                            vt = (vt) * (1 + tva / 100);
                            ttc = dd.totalht + vt1 + vt2 + v;
                            pttc = dd.ht * (1 + t1 / 100 + t2 / 100) * (1 + tva / 100);
                            // Only remise, net HT, the three tax amounts and net TTC are written.
                            // totalht, unit prices and rates stay as stored.
                            db.Database.ExecuteSqlRaw("update detccs set remise={0},totalhtnet={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttcnet={5} where ccommandeid = {6} and  detccid={7}",
                                dd.remise, dd.totalhtnet, vt1, vt2, v, vt, (Entity).ccommandeid, dd.detccid);

                        }

                        db.Database.CommitTransaction();


                    }
                    catch (Exception ex)
                    {

                        db.Database.RollbackTransaction();

                    }
                }
                // Setting 99 makes recalculdet's test pass unless the mode id itself is 99. The
                // mode's tax flags are then reapplied to the rewritten lines, and Entity is
                // reloaded.
                ancienmodeid = 99;
                recalculdet();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, reprices every line of the order from its product's current sale
        /// price and tax rates, keeping quantities and remises. A "No" answer stops.
        /// </summary>
        [Command]
        public void Updateprix()
        {
            try
            {
                // Refused whenever Nochangeclient is true, as computed in OnEntityChanged.
                if (Nochangeclient)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les prixs selon les fiches des produits", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                decimal ht, v, t1, t2, vt1, vt2, t, ttc, pttc,tva,wt1,wt2,wht,wppht,wptva;
                ht = 0;
                t1 = 0;
                t2 = 0;
                tva = 0;
                t = 0;
                ttc = 0;
                vt1 = 0;
                vt2 = 0;
                pttc = 0;
                wt1 = 0;
                wt2 = 0;
                wht = 0;
                wppht = 0;
                wptva = 0;
              
                using (var db = new departmentContext())
                {
                    try
                    {
                        // Lines are loaded before the transaction starts, and each product is then
                        // read without tracking. A missing product makes w null, and the resulting
                        // exception rolls back every price change in the batch.
                        var l = db.detccs.Where(x => x.ccommandeid == (Entity).ccommandeid).ToList();
                        db.Database.BeginTransaction();
                       
                        foreach (var dd in l)
                        {
                            Galvalia.Model.produit w = db.produits.Where(x => x.produitid == dd.produitid).AsNoTracking().FirstOrDefault();
                            // Products without a positive ht_vente leave their lines unchanged.
                            if (w.ht_vente <= 0)
                                continue;
                            wt1 =w.dcvente;
                            wt2 = w.fodecvente;
                            wht = w.ht_vente;
                            wppht = wht;
                            ht = wppht;
                            t1 = wt1;
                            t2 = wt2;
                            pttc = wppht;

                            // Both remises apply to net HT. Example: ht_vente 100, qte 2, remise
                            // 10, remise2 5, dcvente 1, fodecvente 1 and tvavente 19 give totalht
                            // 200 and totalhtnet 171. vtaxe1 and vtaxe2 are 1.71 each and vtva is
                            // 174.42 × 0.19 = 33.1398. totalttcnet is 207.5598, and totalttc is
                            // 200 + 1.71 + 1.71 + 33.1398 = 236.5598.
                            dd.totalht = ht * dd.qte;
                            dd.totalhtnet = dd.totalht*(1-dd.remise/100)*(1-dd.remise2/100);
                            vt1 =dd.totalhtnet* t1 / 100;
                            var vt = dd.totalhtnet;
                            vt2 = vt * t2 / 100;
                            vt = vt * (1 + t2 / 100 + t1 / 100);
                            wptva = w.tvavente;
                            tva = wptva;
                            v = vt * tva / 100;
                            vt = (vt) * (1 + tva / 100);
                            ttc = dd.totalht + vt1 + vt2 + v;
                            pttc = wht * (1 + t1 / 100 + t2 / 100) * (1 + tva / 100);
                            db.Database.ExecuteSqlRaw("update detccs set ht={0},totalht={1},totalhtnet={2}, taxe1={3},taxe2={4},tva={5},vtaxe1={6},vtaxe2={7},vtva={8},ttc={9},totalttc={10},totalttcnet={11} where detccid={12}",
                                wht, dd.totalht, dd.totalhtnet, wt1, wt2, wptva, vt1, vt2, v, pttc, ttc, vt, dd.detccid);
                            

                        }

                       db.Database.CommitTransaction();
                        
                    }
                    catch (Exception ex)
                    {

                        db.Database.RollbackTransaction();
                        
                    }
                }
                // Forces the same recalculdet as Updateremise, so the order mode's tax flags are
                // applied on top of the product rates just written.
                ancienmodeid = 99;
                recalculdet();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Set once in the constructor from the margin settings and user rights.
        /// </summary>
        public bool Showmargeht { get; set; }
        
        public bool Showmargettc { get; set; }

        /// <summary>
        /// Opens the e-mail dialog prefilled with this order's id, number, typeid 1 and client.
        /// Closing it reloads Entity through Rr_Closed.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                masteremail mm = new masteremail();
                masteremailViewModel bb = new masteremailViewModel(mm);
                Dictionary<String, object> p = new Dictionary<String, object>();
                p.Add("documentid", (Entity).ccommandeid);
                p.Add("Mytitle", "Envoi Email BL Client N° : "+ (Entity).ccommandenumero.ToString());
                p.Add("typeid", 1);
                p.Add("Myobjet", "Commande N° : "+Entity.ccommandenumero.ToString());
                p.Add("clientid", (Entity).clientid);
                bb.getparams(p);
                mm.DataContext = bb;
                mm.Closed += Rr_Closed;
                mm.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the cloning window maximized for this order. Closing it returns to the first tab
        /// and reloads Entity and detail through myrefreshTab.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                Dictionary<string, object> configs = new Dictionary<string, object>() { { "ccommande", Entity.ccommandeid } };
                clonageView re = new clonageView(configs );
                re.WindowState = WindowState.Maximized;
                re.Closed += (sender, e) =>
                {
                    myrefreshTab();

                };

                re.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Selects the first tab, reloads Entity, then clears Loadeddetail so that EditOrder(0)
        /// rebuilds the detail view.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();

            Loadeddetail = false;
            EditOrder(0);


        }
        private DateTime? _Mydatelivraison;
        /// <summary>
        /// The setter raises a notification even for an unchanged value. A non-null date is copied
        /// into Entity; null leaves Entity's date as it is, and SaveCore then refuses to save.
        /// </summary>
        public DateTime? Mydatelivraison
        {
            get
            {
                return _Mydatelivraison;
            }
            set
            {
                _Mydatelivraison = value;
                this.RaisePropertyChanged(vm => vm.Mydatelivraison);
                if (value != null)
                    Entity.datelivraison = (DateTime)value;

            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// Saves and reloads Entity by key. ancienmodeid is set to the current mode first, so the
        /// mode comparison in OnEntityChanged and recalculdet sees no change for this reload. Any
        /// exception is ignored.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                ancienmodeid = Mymodeid;
                base.OnEntitySaved((Entity).ccommandeid, Entity, false);
                        base.LoadEntityByKey((Entity).ccommandeid);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Window title, set in OnEntityChanged from the order state and number.
        /// </summary>
        public virtual string TileEdit { get; set; }

        /// <summary>
        /// Reapplies the tax rules of the order's modepiece to all its lines. Every branch works on
        /// a fresh context inside its own transaction, and the method ends with myrefresh.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // Runs only after a mode change is recorded: ancienmodeid must be positive and
                // differ from Mymodeid. Otherwise the method only reloads Entity. An unknown
                // modepieceid also skips the recalculation.
                if (ancienmodeid > 0 && ancienmodeid!=Mymodeid)
                {
                    Galvalia.Model.modepiece mp = mycontext.modepieces.Where(x => x.modepieceid == (Entity).modepieceid).FirstOrDefault();
                    if (mp != null)
                    {
                        // When both flags are set, one statement clears all taxes of the order's
                        // lines and copies HT values into the TTC columns. For example, a line
                        // with totalhtnet 180 gets totalttcnet 180.
                        if (mp.istaxe && mp.istva)
                        {
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    db.Database.BeginTransaction();
                                    db.Database.ExecuteSqlRaw("update detccs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where ccommandeid={0}", Entity.ccommandeid);
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    db.Database.RollbackTransaction();
                                }
                            }


                        }
                        else {


                            // With istva alone, dc and fodec come back from each product's dcvente
                            // and fodecvente, and tva is set to zero.
                            if (mp.istva)
                            {
                                decimal t1, t2, v1, v2, v3, ttc, ht, vv, tva;
                                t1 = 0; t2 = 0; v1 = 0; v2 = 0; v3 = 0; ttc = 0; ht = 0; vv = 0; tva = 0;

                                using (var db = new departmentContext()) {
                                    try
                                    {
                                        // Lines are read and each product is looked up per line.
                                        // An exception, such as one caused by a missing product,
                                        // rolls back the whole batch.
                                        var l = db.detccs.Where(x => x.ccommandeid == Entity.ccommandeid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in l)
                                        {
                                            var ff = db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                            t1 = ff.dcvente;
                                            t2 = ff.fodecvente;
                                            v1 = dd.totalhtnet * t1 / 100;
                                            v2 = dd.totalhtnet;
                                            v3 = v2 * t2 / 100;
                                            v2 = v2 * (1 + t2 / 100 + t1 / 100);
                                            ht = dd.totalht;
                                            // totalttc adds the taxes, computed on net HT, to the
                                            // gross totalht. Example: totalht 200, totalhtnet 180,
                                            // dc 1 and fodec 1 give vtaxe1 and vtaxe2 of 1.8 each,
                                            // totalttc 203.6 and totalttcnet 183.6. The unit ttc
                                            // becomes ht × 1.02.
                                            ttc = ht + v1 + v3;
                                            
                                            vv = dd.ht * (1 + t1 / 100 + t2 / 100);
                                            db.Database.ExecuteSqlRaw("update detccs set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detccid={7}",
                                                t1, t2, v1, v3, vv, ttc, v2, dd.detccid);

                                        }

                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        db.Database.RollbackTransaction();
                                    }
                                }
                            }
                            else if (mp.istaxe)
                            {
                                // With istaxe alone, taxe1 and taxe2 become 0 and tva comes from
                                // the product. Example: totalhtnet 180, totalht 200 and tvavente
                                // 19 give vtva 34.2, totalttcnet 214.2 and totalttc 234.2.
                                decimal t1, t2, v1, v2, v3, ttc, ht, vv, tva;
                                t1 = 0; t2 = 0; v1 = 0; v2 = 0; v3 = 0; ttc = 0; ht = 0; vv = 0; tva = 0;
                                using (var db = new departmentContext())
                                {
                                    try
                                    {
                                        var l = db.detccs.Where(x => x.ccommandeid == Entity.ccommandeid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in l)
                                        {
                                            var ff = db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();

                                            v3 = 0; t1 = 0; t2 = 0;
                                            v2 = dd.totalhtnet;
                                            v3 = 0;
                                            tva = ff.tvavente;
                                            v1 = v2 * tva / 100;
                                            v2 = v2 * (1 + tva / 100);
                                            ht = dd.totalht;
                                            ttc = ht + v1;
                                            
                                            vv = dd.ht * (1 + tva / 100);
                                            db.Database.ExecuteSqlRaw("update detccs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detccid={9}",
                                                t1, t2, tva, v3, v3, v1, vv, ttc, v2, dd.detccid);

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
                                // With neither flag, all three rates come from the product and are
                                // applied as in Updateremise, so tva is charged on net HT plus dc
                                // and fodec.
                                decimal t1, t2, v1, v2, t, v, ttc, ht, vt, vv, tva;
                                t1 = 0; t2 = 0; v1 = 0; v2 = 0; t = 0; v = 0; ttc = 0; ht = 0; vt = 0; vv = 0; tva = 0;
                                using (var db = new departmentContext())
                                {
                                    try
                                    {
                                        var l = db.detccs.Where(x => x.ccommandeid == Entity.ccommandeid).ToList();
                                        db.Database.BeginTransaction();
                                        foreach (var dd in l)
                                        {
                                            var ff = db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();

                                            t = 0;
                                            t1 = ff.dcvente;
                                            t2 = ff.fodecvente;
                                            v1 = dd.totalhtnet * t1 / 100;
                                            vt = dd.totalhtnet;
                                            v2 = vt * t2 / 100;
                                            vt = vt * (1 + t2 / 100 + t1 / 100);
                                            tva = ff.tvavente;
                                            t = tva;
                                            v = vt * tva / 100;
                                            vt = (vt) * (1 + tva / 100);
                                            ht = dd.totalht;
                                            ttc = ht + v1 + v2 + v;
                                            
                                            vv = dd.ht * (1 + t1 / 100 + t2 / 100) * (1 + tva / 100);
                                            db.Database.ExecuteSqlRaw("update detccs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detccid={9}",
                                                t1, t2, t, v1, v2, v, vv, ttc, vt, dd.detccid);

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
                // Reached in every case. myrefresh also stores the current mode in ancienmodeid,
                // so the same change is not recalculated again.
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Moves every line of the order to the current Mysiteid in one transaction, then reloads
        /// Entity. Errors are shown in a message box.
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
                        db.Database.ExecuteSqlRaw("update detccs set siteid={0} where ccommandeid={1}", Mysiteid, Entity.ccommandeid);
                        db.Database.CommitTransaction();
                    }

                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }
                }


                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
       
        /// <summary>
        /// Backing field for Mymodestock, synced from Entity in OnEntityChanged.
        /// </summary>
        private int _Mymodestock;
        
        

        /// <summary>
        /// Site of the order. Changing it takes effect on the lines only after the next load, when
        /// OnEntityChanged sees it differ from anciensiteid and calls recalculsite.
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


                // Only positive ids are written into Entity; 0 or less leaves the stored siteid.
                // For new orders, SaveCore then falls back to the configured site.
                if (_Mysiteid > 0)
                {
                    (Entity).siteid = Mysiteid;



                }
            }
        }

        /// <summary>
        /// Locks client changes and blocks Updateprix. Recomputed on each load in OnEntityChanged.
        /// </summary>
        public bool Nochangeclient { get; set; } = false;
        
        
        /// <summary>
        /// True while the order is new. OnEntityChanged sets it after each load.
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
        public bool Showsite { get; set; }
        /// <summary>
        /// Visibility of the order type selector. OnEntityChanged turns it on when
        /// mydbinit.typecommandeid is positive.
        /// </summary>
        public bool Showtypecommande
        {
            get { return _Showtypecommande; }
            set
            {
                _Showtypecommande = value;
                this.RaisePropertyChanged(vm => vm.Showtypecommande);
            }
        }
        public bool Showmodestock { get; set; }

        public bool Nochangemodestock { get; set; }
        /// <summary>
        /// Copies the stock mode into Entity on change. Nochangemodestock freezes it for saved
        /// orders that have quantities.
        /// </summary>
        public int Mymodestock
        {
            get
            {
                return _Mymodestock;
            }
            set {
                if (_Mymodestock == value)
                    return;
                _Mymodestock = value;
                this.RaisePropertyChanged(x => x.Mymodestock);
                (Entity).modestock = Mymodestock;
            }
        }
        /// <summary>
        /// Locks the site selector for saved orders, and for new orders when the user lacks the
        /// updatesitevente right.
        /// </summary>
        public bool Nochangesite { get; set; } = false;
        /// <summary>
        /// Runs after the base replaces or reloads Entity. It recomputes locks and visibility flags
        /// and copies Entity values into the mirror properties. It triggers line recalculations
        /// when mode, client or site differ from those remembered at the previous load, then stores
        /// the current values for the next comparison.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            Mystate = IsNew();
            Isedit = !IsNew();
            this.RaisePropertyChanged(vm => vm.Isedit);
            this.RaisePropertyChanged(vm => vm.Mystate);
            // Without an entity or a primary key, only Mystate and Isedit are updated.
            if (Entity == null || !Repository.HasPrimaryKey(Entity))
                return;
            
            Showtypecommande = mydbinit.typecommandeid > 0 ? true : false;
            this.RaisePropertyChanged(vm => vm.Showtypecommande);
            Nochangesite = !IsNew() || mydbinit.verifdroitbyname("updatesitevente") == false;
            this.RaisePropertyChanged(vm => vm.Nochangesite);
            Nochangemodestock = !IsNew() && (Entity).totalqte > 0;
            this.RaisePropertyChanged(vm => vm.Nochangemodestock);

            Showmodestock =mydbinit.modestock>0 ? true : false;
            this.RaisePropertyChanged(vm => vm.Showmodestock);
              Mymodestock = (Entity).modestock;
              this.RaisePropertyChanged(vm => vm.Mymodestock);
              // Example: a saved order with acompte 0, totalqte 5 and transfere false locks the
              // client only if the user lacks the updateclient right. Any acompte above 0 locks it
              // whatever the quantities.
              Nochangeclient = !IsNew() && ((Entity).acompte>0 || (((Entity).totalqte > 0 && (notupdateclient || (Entity).transfere))));
              this.RaisePropertyChanged(vm => vm.Nochangeclient);
              

            // New orders get a generic title and, when a type was passed at creation, that type.
            // Saved orders show their number and load the delivery date into Mydatelivraison.
            if (IsNew())
            {
                TileEdit = "Nouveau Commande Client";
                if (Mytypeid != null && Mytypeid > 0)
                {
                    Mytypecommandeid = (int)Mytypeid;

                    this.RaisePropertyChanged(vm => vm.Mytypecommandeid);
                }
            }
            else
            {
                TileEdit = "Commande Client N° " + (Entity).ccommandenumero.ToString();
                Mydatelivraison = (Entity).datelivraison;
                this.RaisePropertyChanged(vm => vm.Mydatelivraison);
            }
            this.RaisePropertyChanged(vm => vm.TileEdit);
            Showsite = mydbinit.showsitevente;
            // Values are copied back through setters that also write into Entity; since they come
            // from Entity, the written values are the same. Myclientid also loads the client with
            // its solde and echeance.
            Myclientid = (Entity).clientid;
            this.RaisePropertyChanged(vm => vm.Myclientid);
            Mymodeid = (Entity).modepieceid;
            this.RaisePropertyChanged(vm => vm.Mymodeid);
            Myetatid = (Entity).etatcommandeid;

            this.RaisePropertyChanged(vm => vm.Myetatid);
            Mysiteid =(Entity).siteid;
            this.RaisePropertyChanged(vm => vm.Mysiteid);


            // State at load time, which SaveCore compares priorities against.
            initetatid = Myetatid;
            // Example: the user switches the mode from 1 to 2 and saves. After the reload,
            // ancienmodeid 1 differs from Mymodeid 2, so recalculdet rewrites the line taxes and
            // the detail view is marked for reload.
            if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
            {
                recalculdet();
                Loadeddetail = false;
            }
            // Tariff recalculation needs ismultitarif and a previous client that differs from the
            // current one.
            if (mydbinit.ismultitarif && ancienclientid > 0 && ancienclientid != Myclientid)
            {
                recalcultarif();
                Loadeddetail = false;
            }
            if (anciensiteid > 0 &&anciensiteid != Mysiteid)
            {
                recalculsite();
                Loadeddetail = false;
            }
            // EditOrder(0) rebuilds the detail only when Loadeddetail is false, for example after
            // a recalculation above cleared it.
            EditOrder(0);
            // The remembered values are updated only after the checks, so the next load compares
            // against this one.
            ancienmodeid = Mymodeid;
            ancienclientid = Myclientid;
            anciensiteid = Mysiteid;

            Mydescription = (Entity).description;
            this.RaisePropertyChanged(vm => vm.Mydescription);
            Mychauffeurid = (Entity).chauffeurid;
            this.RaisePropertyChanged(vm => vm.Mychauffeurid);
            Myvehiculeid = (Entity).vehiculeid;
            this.RaisePropertyChanged(vm => vm.Myvehiculeid);
            Mymodalitereglementid = (Entity).modalitereglementid;
            this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
            // A null employeeid sets Myemployeeid to null. Only then can the Myclientid setter
            // fill it from the client.
            if ((Entity).employeeid != null)
            {
                Myemployeeid = (int)(Entity).employeeid;
                this.RaisePropertyChanged(vm => vm.Myemployeeid);
            }
            else
            {
                Myemployeeid = null;
                this.RaisePropertyChanged(vm => vm.Myemployeeid);

            }
           
            if ((Entity).clientcommissionid != null)
            {
                Myclientcommissionid = (int)(Entity).clientcommissionid;
                this.RaisePropertyChanged(vm => vm.Myclientcommissionid);
            }
            else
            {
                Myclientcommissionid = null;
                this.RaisePropertyChanged(vm => vm.Myclientcommissionid);
            }

            // A null statusreglementid or modelivraisonid leaves the previous mirror value in
            // place. A null typecommandeid sets 0, which the setter does not write back into
            // Entity.
            if ((Entity).statusreglementid != null)
                Mystatusid = (int)(Entity).statusreglementid;
            this.RaisePropertyChanged(vm => vm.Mystatusid);
            if ((Entity).modelivraisonid != null)
                Mymodelivraisonid = (int)(Entity).modelivraisonid;
            this.RaisePropertyChanged(vm => vm.Mymodelivraisonid);
            if ((Entity).typecommandeid != null)
                Mytypecommandeid = (int)(Entity).typecommandeid;
            else
                Mytypecommandeid = 0;
            this.RaisePropertyChanged(vm => vm.Mytypecommandeid);

        }
        /// <summary>
        /// Loaded on first read once Entity exists. Before that the getter returns null and tries
        /// again on the next read.
        /// </summary>
        private System.Collections.Generic.List<Galvalia.Model.site> _Lookupsite = null;

        public System.Collections.Generic.List<Galvalia.Model.site> Lookupsite
        {
            get
            {
               
                if ((Entity) != null && _Lookupsite == null)
                    _Lookupsite = mycontext.sites.ToList();
                return _Lookupsite;
            }
            set {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        
         /// <summary>
         /// Client and site of the previous load, both 0 until OnEntityChanged first runs. The
         /// first load therefore never triggers recalcultarif or recalculsite.
         /// </summary>
         private long ancienclientid=0;
         private int anciensiteid=0;
       
        /// <summary>
        /// Reprices the order's lines when the client changes between the two price sets. The lines
        /// are rewritten in one transaction, then Entity is reloaded. Errors are ignored.
        /// </summary>
        private void recalcultarif()
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        // The new tariff is the current client's tarifid, or 1 when null. The old
                        // one is 2 only when the previous client has tarifid exactly 2, otherwise
                        // 1. Example: a previous tarifid 3 and a new tarifid 1 compare as 1 and 1,
                        // so nothing changes. That early return also skips myrefresh.
                        int tarifidnew = 1;
                        if (Selectedclient.tarifid != null)
                            tarifidnew = (int)Selectedclient.tarifid;
                        int tarifid = 1;
                        var qq = db.clients.Where(x => x.clientid == ancienclientid && x.tarifid == 2).FirstOrDefault();
                        
               if (qq != null)
                            tarifid = 2;

                        if (tarifid == tarifidnew)
                            return;
                        

                        var l = db.detccs.Where(x => x.ccommandeid == (Entity).ccommandeid).ToList();
                        decimal ht, v, t1, t2, vt1, vt2, t, ttc, pttc,tva,pht;
                        ht = 0;
                        t1 = 0;
                        t2 = 0;
                        tva = 0;
                        t = 0;
                        ttc = 0;
                        vt1 = 0;
                        vt2 = 0;
                        pttc = 0;
                        pht = 0;
                        

                        db.Database.BeginTransaction();
                        foreach (var dd in l)
                        {


                            var dff = db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                            
                            // A tarifidnew above 1 prices from ht_vente2, otherwise from ht_vente.
                            // Each line keeps its rates and its first remise, and remise2 is not
                            // applied.
                            if (tarifidnew > 1)
                                pht = dff.ht_vente2;
                            else
                                
                                pht = dff.ht_vente;

                            // Example: pht 80, qte 2, remise 10, taxe1 1, taxe2 1 and tva 19 give
                            // totalht 160 and totalhtnet 144. vtaxe1 and vtaxe2 are 1.44 each and
                            // vtva is 144 × 1.02 × 0.19 = 27.9072. totalttcnet is 174.7872 and
                            // totalttc is 190.7872.
                            dd.totalht = pht * dd.qte;
                            dd.totalhtnet = pht * dd.qte * (1 - dd.remise / 100);
                            vt1 = dd.totalhtnet * dd.taxe1 / 100;
                            decimal vt = dd.totalhtnet;
                            vt2 =vt* dd.taxe2 / 100;

                            vt = vt * (1 + dd.taxe2 / 100 + dd.taxe1 / 100);
                            v = vt * dd.tva / 100;
                            ttc =dd.totalht+vt1+vt2+v;
                            dd.totalttcnet=dd.totalhtnet+vt1+vt2+v;
                            dd.ht = pht;
                            dd.ttc= pht * (1 + dd.taxe1 / 100 + dd.taxe2 / 100) * (1 + dd.tva / 100);



                            db.Database.ExecuteSqlRaw("update detccs set ht={0},ttc={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6},totalhtnet={7},totalht={8} where detccid={9}",
                                pht, dd.ttc, vt1, vt2, v, ttc, dd.totalttcnet, dd.totalhtnet, dd.totalht, dd.detccid);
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
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Order types, loaded on first read once Entity exists and cached afterwards.
        /// </summary>
        private System.Collections.Generic.List<Galvalia.Model.typecommande> _Lookuptype = null;
        
        public System.Collections.Generic.List<Galvalia.Model.typecommande> Lookuptype
        {
            get
            {
                
                if ((Entity) != null && _Lookuptype == null)
                    _Lookuptype =  mycontext.typecommandes.ToList()
                      ;
                return _Lookuptype;
            }
            set {
                if (_Lookuptype == value)
                    return;
                _Lookuptype = value;
                this.RaisePropertyChanged(x => x.Lookuptype);
            }
        }
        /// <summary>
        /// Setting Entity to null and back, then raising notifications for all properties, makes
        /// every binding read the entity again.
        /// </summary>
        void ChildViewModel_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Galvalia.Model.ccommande tempEntity = Entity;
            Entity = null;
            Entity = tempEntity;
            this.RaisePropertiesChanged();
        }
        
        /// <summary>
        /// Employee lookup over the employees set with no extra query projection.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.employee> Lookupemployees
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.employee, int>(x => x.Lookupemployees,  x => x.employees,  null);
            }
        }
        private Galvalia.Model.employee selectedemployee;

        public Galvalia.Model.employee Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set {
                if (selectedemployee == value)
                    return;
                selectedemployee = value;
                this.RaisePropertyChanged(x => x.Selectedemployee);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.devise, int>(x => x.Lookupdevises,  x => x.devises,null);
            }
        }
        private Galvalia.Model.devise selecteddevise;

        public Galvalia.Model.devise Selecteddevise
        {
            get
            {
                return selecteddevise;
            }
            set {
                if (selecteddevise == value)
                    return;
                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }

        private int _Mytypecommandeid;
        /// <summary>
        /// For a new order with Mytypeid set, the getter returns Mytypeid whatever was assigned.
        /// The setter writes into Entity only values above 0.
        /// </summary>
        public int Mytypecommandeid
        {
            get
            {
                if (IsNew() && Mytypeid != null)
                    _Mytypecommandeid = (int)Mytypeid;
                return _Mytypecommandeid;
            }
            set
            {
                if (_Mytypecommandeid == value)
                    return;
                _Mytypecommandeid = value;
                this.RaisePropertyChanged(x => x.Mytypecommandeid);


                if (_Mytypecommandeid > 0)
                {
                    (Entity).typecommandeid = Mytypecommandeid;

                }
            }

        }


        private Galvalia.Model.typecommande selectedtypecommande;

        public Galvalia.Model.typecommande Selectedtypecommande
        {
            get
            {
                return selectedtypecommande;
            }
            set {
                if (selectedtypecommande == value)
                    return;
                selectedtypecommande = value;
                this.RaisePropertyChanged(x => x.Selectedtypecommande);
            }
        }
        /// <summary>
        /// Validates and completes the order before the base saves it. Any exception shows its
        /// message and reports failure, so nothing is saved.
        /// </summary>
        protected override bool SaveCore()
        {
            try {

                if (Mydatelivraison == null)
                {
                    DXMessageBox.Show("Erreur : Date Livraison Vide ");
                    return false;
                }
                Entity.datelivraison = (DateTime)Mydatelivraison;
                if (IsNew() && Selectedclient != null) {
                    // Selectedclient is realigned with Myclientid when they differ, so the credit
                    // checks below use the client actually chosen.
                    if (Selectedclient.clientid!=Myclientid)
                    {
                        Selectedclient = LookUpclients.Entities.Where(x => x.clientid == Myclientid).FirstOrDefault();
                    }
                    // A cap of 0 disables the check, and reaching the cap exactly refuses the
                    // order. Example: plafonsolde 5000 with solde 5000 is refused, and with solde
                    // 4999 it passes. plafonecheance works the same way on echeance.
                    if (Selectedclient.plafonsolde > 0 && Selectedclient.solde >= Selectedclient.plafonsolde)
                    {
                        DXMessageBox.Show(String.Format("Operation Réfusé, Plafon Solde = {0}",Selectedclient.plafonsolde.ToString("### ##0.000")));
                        return false;
                    }
                    if (Selectedclient.plafonecheance > 0 && Selectedclient.echeance >= Selectedclient.plafonecheance)
                    {
                        DXMessageBox.Show(String.Format("Operation Réfusé, Plafon Echéance = {0}",Selectedclient.plafonecheance.ToString("### ##0.000")));
                        return false;
                    }
                }
                if (!IsNew())
                {
                    // Saved orders: the literal login "Admin" skips both state checks below.
                    bool verif=mydbinit.CurrentUser.login == "Admin";
                    if (!verif)
                    {
                        Galvalia.Model.etatcommande etat = Lookupetat.Entities.Where(x => x.etatcommandeid == initetatid).FirstOrDefault();

                        // The chosen state may not have a lower priorite than the state the order
                        // was loaded with. Example: loaded at priorite 3, choosing priorite 2 is
                        // refused, while 3 or higher passes.
                        if (Selectedetat.priorite<etat.priorite)
                            {
                            DXMessageBox.Show("Erreur : Etat Commande non valide Probleme priorité ave facilite de commandfe et driver !");
                            return false;
                        }
                        verif = true;
                        // userlist holds user ids separated by ';'. A user whose id is in the list
                        // is refused, for example userid 7 with userlist "3;7". An empty list
                        // allows everyone.
                        if (!String.IsNullOrEmpty(Selectedetat.userlist))
                        {
                            
                            string[] ll = Selectedetat.userlist.Split(';');
                            if (ll.Contains(mydbinit.userid.ToString()))
                                verif = false;
                        }
                        
                    }
                    if (!verif)
                    {
                        DXMessageBox.Show("Erreur : Etat Commande non autorisé !");
                        return false;
                    }
                        
                  
                }


                // Selected lookups override the values already in Entity. A null selection leaves
                // the Entity value as it is.
                if (Selectedclient != null)
                {
                    (Entity).clientid = Selectedclient.clientid;
                }
                if (Selectedemployee != null)
                {
                    (Entity).employeeid = Selectedemployee.employeeid;
                }

                if (Selectedetat != null)
                {
                    (Entity).etatcommandeid = Selectedetat.etatcommandeid;
                }
                if (Selectedmode != null)
                {
                    (Entity).modepieceid = Selectedmode.modepieceid;
                }
                // The client's deviseid is used only when no devise is selected. A selected devise
                // is not copied here.
                if (Selecteddevise == null && Selectedclient != null && Selectedclient.deviseid != null)
                {
                    (Entity).deviseid = (int)Selectedclient.deviseid;
                }

                // New orders get the configured site when none is set, the current user, the
                // creation type, and a number from ccommande.Getnumber for the order year, type
                // and site.
                if (IsNew())
                {
                    if (Mysiteid <= 0)
                        (Entity).siteid = mydbinit.mysite.siteid;
                    (Entity).userid = mydbinit.userid;
                    if (Mytypeid != null && Mytypeid > 0)
                        (Entity).typecommandeid = Mytypeid;
                    (Entity).ccommandenumero = Galvalia.Model.ccommande.Getnumber(mycontext.ccommandes.AsNoTracking(), (Entity).ccommandedate.Year, Selectedtypecommande, (Entity).siteid);
                    
                }
                // The base save runs only after every check above has passed.
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Marks the view as loaded and, for a saved order, builds the detail view. Loadedcommande
        /// is set before EditOrder, whose guard needs it. It is set again after the try, so a new
        /// order or a failure still counts as loaded.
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
            }
            catch (Exception ex)
            {
            }
            Loadedcommande = true;
        }
         
        /// <summary>
        /// One-time load flags for the tabs. EditOrder sets each flag after its view is created,
        /// and recalculations clear Loadeddetail to force a rebuild.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        public bool Loadedcommande { get; set; } = false;
        bool Loadednote { get; set; } = false;
        public bool Loadedpiece { get; set; } = false;
        bool Loadedreglement { get; set; } = false;
        /// <summary>
        /// Frame supplied by the view through LoadFram; the non-grid detail view is navigated into
        /// it.
        /// </summary>
        System.Windows.Controls.Frame myfram;
        /// <summary>
        /// Stores the frame passed by the view, then builds the detail view into it. A non-Frame
        /// object stores null. Errors are shown in a message box.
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
        System.Windows.Controls.Frame myframreclamation;
        /// <summary>
        /// Stores the frame for the reclamation tab and shows the reclamation list in it.
        /// </summary>
        [Command]
        public void LoadFramreclamation(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myframreclamation = obj as System.Windows.Controls.Frame;
                    EditOrder(2);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        
/// <summary>
/// Loads the content of one tab, chosen by an int: 0 detail, 2 reclamation, 3 reglement, 4 note and
/// 5 transfer. Other values do nothing, and any exception is ignored.
/// </summary>
[Command]
        public virtual void EditOrder(object parameter) {
            try
            {
                
                // Nothing loads until the view has signalled ViewLoaded, except in grid-row entry
                // mode.
                if (!Loadedcommande && !mydbinit.saisiegridrow)
                    return;
                if (parameter !=null)
                {
                    // The parameter must be a boxed int. A string such as "0" throws on the cast,
                    // and the catch ends the call without a message.
                    int cmd = (int)parameter;
                    
                   

                    if (cmd==0)
                    {
                        if (Loadeddetail == false)
                        {

                            if (this == null || (Entity) == null || IsNew())
                                return;
                            // In grid-row mode the lines go straight into Listedets. Otherwise a
                            // detailventeViewModel is built with the document id, client, date,
                            // site and mode.
                            if (mydbinit.saisiegridrow)
                            {
                                remplirgriddet();
                                Loadeddetail = true;
                            }
                            else
                            {
                                INavigationService dxFrameNavigationService = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                Dictionary<String, object> parametre = new Dictionary<String, object>();
                                parametre.Add("typeid", 1);
                                parametre.Add("documentid", (Entity).ccommandeid);
                                parametre.Add("clientid", (Entity).clientid);
                                parametre.Add("date", (Entity).ccommandedate);
                                parametre.Add("siteid", (Entity).siteid);
                                // Selectedmode is reused only when it matches the order's
                                // modepieceid. Otherwise the mode is read again by id.
                                Galvalia.Model.modepiece z = Selectedmode;
                                if (z == null || z.modepieceid != (Entity).modepieceid)
                                    z = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == (Entity).modepieceid).FirstOrDefault();
                                parametre.Add("Mymode", z);



                                detailventeViewModel detailVM = new detailventeViewModel();
                                detailVM.setparams(parametre);

                                detailVM.SetParentViewModel(this);
                                
                                
                                detailView m = new detailView();

                                m.DataContext = detailVM;
                                
                                // Loadeddetail becomes true only after navigation. A call made
                                // before LoadFram has supplied the frame leaves the detail pending
                                // for the next call.
                                if (myfram != null)
                                {
                                    myfram.Navigate(m);

                                    Loadeddetail = true;
                                }
                            }

                        }


                    }
                    else if (cmd == 2)
                    {
                        // The reclamationcltCollectionView is created and navigated to on every
                        // call, with no load flag.
                        reclamationcltCollectionView vr = new reclamationcltCollectionView();
                        vr.setcci((Entity).ccommandeid);
                        myframreclamation.Navigate(vr);
                    }

                    else if (cmd == 3)
                    {
                        // The reglement and note tabs load only once and are skipped for new
                        // orders.
                        if (Loadedreglement == false)
                        {
                            if (this == null || (Entity) == null || IsNew())
                                return;
                            this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail4").Navigate("reglementccommandedetView", (Entity).ccommandeid, this);
                            Loadedreglement = true;
                        }
                    }

                    else if (cmd == 4)
                    {
                        if (Loadednote == false)
                        {
                            if (this == null || (Entity) == null || IsNew())
                                return;
                            INavigationService dxFrameNavigationService = this.GetService<INavigationService>("dxFrameNavigationnote");
                            Dictionary<String, object> parametre = new Dictionary<String, object>();
                            parametre.Add("typeid", 1);
                            parametre.Add("documentid", (Entity).ccommandeid);
                            parametre.Add("clientid", (Entity).clientid);
                            dxFrameNavigationService.Navigate("noteView", parametre, this);
                            Loadednote = true;
                        }
                    }
                    else if (cmd == 5)
                    {
                        // The transfer view is navigated to again on every call.
                        if (this == null || (Entity) == null || IsNew())
                            return;
                        INavigationService dxFrameNavigationService = this.GetService<INavigationService>("dxFrameNavigationtransfert");
                        Dictionary<String, object> parametre = new Dictionary<String, object>();
                        parametre.Add("typeid", 1);
                        parametre.Add("documentid", (Entity).ccommandeid);
                        
                        dxFrameNavigationService.Navigate("detailtransfert", parametre, this);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens the transfer window with typetransfertid 2, carrying the order's id, mode and
        /// site. New or already transferred orders are skipped. Closing the window reloads Entity.
        /// </summary>
        private void createbl()
        {
            try
            {

                if (IsNew() || (Entity).transfere)
                    return;
                
                mastertransfert mm = new mastertransfert();
                masterfactViewModel bb = new masterfactViewModel(mm);
                Dictionary<String, object> p = new Dictionary<String, object>();
                p.Add("typeid", 1);
                p.Add("typetransfertid", 2);

                p.Add("documentid", (Entity).ccommandeid);
                p.Add("modeid", (Entity).modepieceid);
                p.Add("siteid", (Entity).siteid);
                p.Add("Mytitle", "Transfert Bon de commande N° : "+(Entity).ccommandenumero.ToString() + " ---> BL");
                bb.getparams(p);
                mm.DataContext = bb;
                mm.Closed += Rr_Closed;
                mm.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Rr_Closed(object sender, EventArgs e)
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
        /// Opens the transfer window with typetransfertid 3, as in createbl. New or already
        /// transferred orders are skipped.
        /// </summary>
        private void createfacture()
        {
            try
            {
                if (IsNew() || (Entity).transfere)
                    return;

                mastertransfert mm = new mastertransfert();
                masterfactViewModel bb = new masterfactViewModel(mm);
                Dictionary<String, object> p = new Dictionary<String, object>();
                p.Add("typeid", 1);
                p.Add("typetransfertid", 3);
                p.Add("documentid", (Entity).ccommandeid);
                p.Add("modeid", (Entity).modepieceid);
                p.Add("siteid", (Entity).siteid);
                p.Add("Mytitle", "Transfert Bon de commande N° : "+(Entity).ccommandenumero.ToString() + " ---> Facture");
                // typefactureid is passed only when mydbinit.typefactureid is positive and the
                // selected order type has libelle "D" or "N". It then carries the order's
                // typecommandeid.
                if (mydbinit.typefactureid > 0)
                {
                    if ((Entity).typecommandeid != null && Selectedtypecommande != null)
                    {
                        if (Selectedtypecommande.libelle== "D" || Selectedtypecommande.libelle == "N")
                            p.Add("typefactureid", (Entity).typecommandeid);
                    }
                }
 bb.getparams(p);
                mm.DataContext = bb;
                mm.Closed += Rr_Closed;
                mm.ShowDialog();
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
        /// <summary>
        /// Dispatches by name: "bl" calls createbl and "facture" calls createfacture. Other values,
        /// null, and new or transferred orders do nothing.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (IsNew() || (Entity).transfere)
                    return;

                if (parameter != null)
                {

                    switch (parameter as string)
                    {
                        case "bl":
                            {
                                createbl();
                                break;
                            }
                        case "facture":
                            {
                                createfacture();
                                break;
                            }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private int myetatid;
        /// <summary>
        /// Copies the state into Entity on change. SaveCore checks Selectedetat instead, which is
        /// synced separately.
        /// </summary>
        public int Myetatid
        {
            get
            {
                return myetatid;
            }
            set {
                if (myetatid == value)
                    return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                (Entity).etatcommandeid = Myetatid;
            }
        }
        private string mydescription;
        /// <summary>
        /// Unlike the other mirror setters, it raises the notification and writes
        /// Entity.description even when the value is unchanged.
        /// </summary>
        public string Mydescription
        {
            get
            {
                return mydescription;
            }
            set {
                if (mydescription != value)
                {
                    mydescription = value;

                }
                this.RaisePropertyChanged(x => x.Mydescription);
                (Entity).description = Mydescription;
            }
        }
        int mymodeid;
        /// <summary>
        /// Entity.modepieceid changes immediately. Line taxes are recalculated only on a later
        /// load, when OnEntityChanged sees the mode differ from ancienmodeid.
        /// </summary>
        public int Mymodeid
        {
            get
            {
                return mymodeid;
            }
            set {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                (Entity).modepieceid = Mymodeid;
            }
        }

        /// <summary>
        /// Backing field for Myclientid; 0 means no client.
        /// </summary>
        long myclientid=0;

        int mymodelivraisonid;
        /// <summary>
        /// Delivery mode id, written into Entity on change.
        /// </summary>
        public int Mymodelivraisonid
        {
            get
            {
                return mymodelivraisonid;
            }
            set {
                if (mymodelivraisonid == value)
                    return;
                mymodelivraisonid = value;
                this.RaisePropertyChanged(x => x.Mymodelivraisonid);
                (Entity).modelivraisonid =  Mymodelivraisonid;
            }
        }
        private Galvalia.Model.modelivraison selectedmodelivraison;

        public Galvalia.Model.modelivraison Selectedmodelivraison
        {
            get
            {
                return selectedmodelivraison;
            }
            set {
                if (selectedmodelivraison == value)
                    return;
                selectedmodelivraison = value;
                this.RaisePropertyChanged(x => x.Selectedmodelivraison);
            }
        }

        int mystatusid;
        /// <summary>
        /// Payment status id, written into Entity on change.
        /// </summary>
        public int Mystatusid
        {
            get
            {
                return mystatusid;
            }
            set {
                if (mystatusid == value)
                    return;
                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);
                (Entity).statusreglementid = Mystatusid;
            }
        }
        private Galvalia.Model.statusreglement selectedstatus;

        public Galvalia.Model.statusreglement Selectedstatus
        {
            get
            {
                return selectedstatus;
            }
            set {
                if (selectedstatus == value)
                    return;
                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }
        /// <summary>
        /// Lookup over the statusreglements set. The type argument given to the helper is
        /// reglementcticketdetViewModel.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.statusreglement> Lookupstatus
        {
            get
            {
                return GetLookUpEntitiesViewModel<reglementcticketdetViewModel, Galvalia.Model.statusreglement, int>(x => x.Lookupstatus,  x => x.statusreglements,
                   null
                   );
            }
        }
        /// <summary>
        /// Starts at 0 rather than null. OnEntityChanged replaces it with the entity value or null.
        /// </summary>
        long? myclientcommissionid=0;
        public long? Myclientcommissionid
        {
            get
            {
                return myclientcommissionid;
            }
            set {
                if (myclientcommissionid == value)
                    return;
                myclientcommissionid = value;
                this.RaisePropertyChanged(x => x.Myclientcommissionid);
                (Entity).clientcommissionid = Myclientcommissionid;
            }
        }
        int? myvehiculeid;
        /// <summary>
        /// Like the other Entity-backed properties in this class, the setter ignores an unchanged
        /// value and otherwise copies it straight into Entity.
        /// </summary>
        public int? Myvehiculeid
        {
            get
            {
                return myvehiculeid;
            }
            set {
                if (myvehiculeid == value)
                    return;
                myvehiculeid = value;
                this.RaisePropertyChanged(x => x.Myvehiculeid);
                (Entity).vehiculeid = Myvehiculeid;
            }
        }
        int? mychauffeurid;
        public int? Mychauffeurid
        {
            get
            {
                return mychauffeurid;
            }
            set {
                if (mychauffeurid == value)
                    return;
                mychauffeurid = value;
                this.RaisePropertyChanged(x => x.Mychauffeurid);
                (Entity).chauffeurid = Mychauffeurid;
            }
        }
        int? mymodalitereglementid;
        public int? Mymodalitereglementid
        {
            get
            {
                return mymodalitereglementid;
            }
            set {
                if (mymodalitereglementid == value)
                    return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                (Entity).modalitereglementid = Mymodalitereglementid;
            }
        }

        /// <summary>
        /// Loaded without tracking on first read and cached. The setter replaces the cache and
        /// notifies.
        /// </summary>
        public System.Collections.Generic.List<Galvalia.Model.modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null)
                    _Lookupmodalitereglements =  mycontext.modalitereglements.AsNoTracking()
                      .ToList();
                return _Lookupmodalitereglements;
            }
            set {
                if (_Lookupmodalitereglements == value)
                    return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        public System.Collections.Generic.List<Galvalia.Model.vehicule> Lookupvehicules
        {
            get
            {
                if (_Lookupvehicules == null)
                    _Lookupvehicules =  mycontext.vehicules.AsNoTracking()
                      .ToList();
                return _Lookupvehicules;
            }
            set {
                if (_Lookupvehicules == value)
                    return;
                _Lookupvehicules = value;
                this.RaisePropertyChanged(x => x.Lookupvehicules);
            }
        }
        System.Collections.Generic.List<Galvalia.Model.modalitereglement> _Lookupmodalitereglements;
        System.Collections.Generic.List<Galvalia.Model.vehicule> _Lookupvehicules;
        /// <summary>
        /// Mode of the previous load, 0 until the first OnEntityChanged. myrefresh updates it, and
        /// Updateremise and Updateprix set it to 99 to force recalculdet.
        /// </summary>
        private int ancienmodeid =0;
        /// <summary>
        /// State id at the last load, set by OnEntityChanged and compared in SaveCore.
        /// </summary>
        private int initetatid=0;
        /// <summary>
        /// Starts at 0, not null. The client-based default in the Myclientid setter needs null,
        /// which OnEntityChanged sets when the order has no employee.
        /// </summary>
        private int? myemployeeid=0;
        
        public int? Myemployeeid
        {
            get
            {
                return myemployeeid;
            }
            set {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                this.RaisePropertyChanged(x => x.Myemployeeid);
                (Entity).employeeid = Myemployeeid;
            }
        }
        decimal _MySolde;
        /// <summary>
        /// The client's solde, filled by the Myclientid setter.
        /// </summary>
        public decimal MySolde {
            get {
                return _MySolde;
            }
            set {
                if (_MySolde == value)
                    return;
                _MySolde = value;
                this.RaisePropertyChanged(x => x.MySolde);

            }
        }
        decimal _MyEcheance;
        public decimal MyEcheance
        {
            get
            {
                return _MyEcheance;
            }
            set {
                if (_MyEcheance == value)
                    return;
                _MyEcheance = value;
                this.RaisePropertyChanged(x => x.MyEcheance);

            }
        }
        /// <summary>
        /// Changing the client writes it into Entity and reloads the client without tracking. A new
        /// order picks up the client's employee when none is set. A value of 0 or less clears
        /// Selectedclient. Lookup errors are ignored.
        /// </summary>
        public long Myclientid
        {
            get
            {
                return myclientid;
            }
            set {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                (Entity).clientid = Myclientid;
                try
                {
                    if (Myclientid > 0)
                    {
                        Galvalia.Model.client vv = mycontext.clients.AsNoTracking()
    .Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (vv != null)
                        {
                            Selectedclient = vv;
                            MySolde = vv.solde;
                            this.RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = vv.echeance;
                            this.RaisePropertyChanged(x => x.MyEcheance);

                            // Only new orders with no employee take the client's employeeid.
                            // Existing orders keep theirs.
                            if (IsNew())
                            {
                                if (Myemployeeid == null)
                                {
                                    if (vv.employeeid != null)
                                    {
                                        Myemployeeid = vv.employeeid;
                                        this.RaisePropertyChanged(x => x.Myemployeeid);
                                    }
                                }
                            }
                        }
                    }
                    else Selectedclient = null;

                }
                catch (Exception ex)
                {

                }
            
            }
        }
        private object selectedclient2;
        /// <summary>
        /// Receives the row chosen in an asynchronous client lookup.
        /// </summary>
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
                this.RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {

                    // The value must be the DevExpress read-only thread-safe proxy, and its
                    // OriginalRow must be a client. A proxy without OriginalRow clears
                    // Selectedclient.
                    var x = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;

                    if (x.OriginalRow != null)
                    {
                        Selectedclient = (Galvalia.Model.client)x.OriginalRow;
                        return;
                    }


                    Selectedclient = null;
                    return;
                }

                // A null value clears Selectedclient when one is set.
                if (Selectedclient != value)
                {
                    Selectedclient = null;
                }

            }
        }

        public decimal Mysolde { get; set; }
        public decimal Myecheance { get; set; }

        private Galvalia.Model.client selectedclient;
        public Galvalia.Model.client Selectedclient
        {
            get
            {
                // Loaded lazily from Myclientid when no client object is held, so reads after
                // Myclientid changes still find a client.
                if (Myclientid > 0 && selectedclient == null)
                    selectedclient = mycontext.clients.AsNoTracking()
                      .Where(x => x.clientid == Myclientid).FirstOrDefault();
                return selectedclient;
            }
            set {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);

                // For new orders, the client's employee and modepieceid become the defaults.
                // Setting Mymodeid also updates Entity.modepieceid.
                if (Selectedclient != null && IsNew())
                {
                    if (Selectedclient.employeeid != null)
                    {
                        Myemployeeid = Selectedclient.employeeid;
                        this.RaisePropertyChanged(x => x.Myemployeeid);
                    }
                }
                if (IsNew() && Selectedclient != null && Selectedclient.modepieceid != null)
                {
                    Mymodeid = (int)Selectedclient.modepieceid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                }
            }
        }
        private Galvalia.Model.modepiece selectedmode;

        /// <summary>
        /// Read by getproduitbyid for its istva and istaxe flags and by SaveCore to set
        /// modepieceid.
        /// </summary>
        public Galvalia.Model.modepiece Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        private Galvalia.Model.defaultconfig selectedcondition;

        public Galvalia.Model.defaultconfig Selectedcondition
        {
            get
            {
                return selectedcondition;
            }
            set {
                if (selectedcondition == value)
                    return;
                selectedcondition = value;
                this.RaisePropertyChanged(x => x.Selectedcondition);
            }
        }
        private Galvalia.Model.etatcommande selectedetat;

        /// <summary>
        /// State chosen by the user. SaveCore checks its priorite and userlist before copying its
        /// id into Entity.
        /// </summary>
        public Galvalia.Model.etatcommande Selectedetat
        {
            get
            {
                return selectedetat;
            }
            set {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.modelivraison> Lookupmodelivraison
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.modelivraison, int>(x => x.Lookupmodelivraison,  x => x.modelivraisons,
                  null
                   );
            }
        }
        public IEntitiesViewModel<Galvalia.Model.defaultconfig> Lookupcondition
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.defaultconfig, int>(x => x.Lookupcondition,  x => x.defaultconfigs,
                   (IRepositoryQuery<Galvalia.Model.defaultconfig> query) => { return 
                Galvalia.Model.defaultconfig.GetInfo(query);
                   }
                   );
            }
        }
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.modepiece, int>(x => x.Lookupmode,  x => x.modepieces,
                  null
                   );
            }
        }
        public IEntitiesViewModel<Galvalia.Model.etatcommande> Lookupetat
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.etatcommande, int>(x => x.Lookupetat,  x => x.etatcommandes,
                   (IRepositoryQuery<Galvalia.Model.etatcommande> query) => { return Galvalia.Model.etatcommande.GetInfo(query); }
                   );
            }
        }
       
        /// <summary>
        /// Clients are filtered through client.GetclientInfo(query, false) and ordered by name
        /// length, so shorter nom values come first.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel<ccommandeViewModel, Galvalia.Model.client, long>(x => x.LookUpclients,  x => x.clients,
                    (IRepositoryQuery<Galvalia.Model.client> query) => { return Galvalia.Model.client.GetclientInfo(query, false).OrderBy(v => v.nom.Length); }
                    );
            }
        }
        /// <summary>
        /// Opens related screens by key. "creglement" opens the payment window, "produit" and
        /// "client" open new tabs, and "ccommande" opens a new order. "sortie" opens the linked
        /// bonsortie or a new one, and "next" and "previous" open neighbouring order numbers.
        /// Unknown keys do nothing, and errors are shown.
        /// </summary>
        public void CreateDocument(Object arg)
        {
            try
            {
                string id = "produitViewNew";
                ViewModelInitInfo view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg as string)
                {
                    case "creglement":
                        {
                            // The payment window gets mode 3, the order's netapayer, id, client
                            // and totalttc, and the entity. Closing it reloads Entity through
                            // Creg_Closed.
                            reglementwindow reglementwindowv = new reglementwindow(3, (Entity).netapayer, (Entity).ccommandeid, (Entity).clientid, (Entity).totalttc, 0, (Entity));
                            reglementwindowv.Closed += Creg_Closed;
                            reglementwindowv.ShowDialog();
                            break;
                        }
                    case "produit":
                        {

                            // Tab ids use DateTime.Now.ToLongDateString(), which holds only the
                            // date, not the time of day. The new view model's ParentViewModel is
                            // this order.
                            view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            id = "produitViewNew" + DateTime.Now.ToLongDateString();
                            var dataContext = ProduitViewModel.Create(null, view, id, null, 1);
                            dataContext.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = dataContext }, "Nouveau Produit", id, null));

                            break;
                        }
                    case "client":
                        {

                            view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            id = "clientViewNew" + DateTime.Now.ToLongDateString();
                            var dataContext = Galvalia.ViewModels.clientViewModel.Create(null, view, id);
                            dataContext.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.clientView(0, null) { DataContext = dataContext }, "Nouveau Client", id, null));
                            break;
                        }
                    case "ccommande":
                        {
                            // Closes this order, then opens a new one with the same Mytypeid. The
                            // grid-row window is used when saisiegridrow is set.
                            MyClose();
                            view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                            id = "ccommandeViewNew" + DateTime.Now.ToLongDateString();
                            var dataContext = Create(null, view, id, Mytypeid);
                            dataContext.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                            {
                                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.ccommandewindowView(dataContext) { DataContext = dataContext }, "Nouveau Commande Vente", id, null));

                            }
                            else
                            {
                                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = dataContext }, "Nouveau Commande Vente", id, null));

                            }

                            break;
                        }
                    case "sortie":
                        {
                            // A bonsortie linked to both this client and this order is opened when
                            // it exists. Otherwise a new one is created and preset with the order
                            // and client ids.
                            Galvalia.Model.bonsortie y = mycontext.bonsorties.AsNoTracking().Where(x => x.clientid != null && x.clientid == (Entity).clientid &&
                                     x.ccommandeid != null && x.ccommandeid == (Entity).ccommandeid)
                                .FirstOrDefault();
                            if (y != null)
                            {
                                view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, PrimaryKey = y.bonsortieid, IsSharedTreeRoot = false };
                                id = String.Format("bonsortie {0}", y.bonsortieid);
                                var dataContexte = bonsortieViewModel.Create(null, view, id);
                                dataContexte.ParentViewModel = this.ParentViewModel;
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.bonsortieView() { DataContext = dataContexte}, String.Format("Bon Sortie {0}", y.bonsortienumero), id, null));

                            }
                            else
                            {
                                view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                                id = "bonsortieViewNew" + DateTime.Now.ToLongDateString();                                 
                                var dataContexte = bonsortieViewModel.Create(null, view, id, (Entity).ccommandeid, (Entity).clientid);
                                dataContexte.ParentViewModel = this;
                                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.bonsortieView() { DataContext = dataContexte}, "Nouveau Bon Sortie", id, null));

                            }

                            break;
                        }
                    case "next":
                        {
                            if (IsNew())
                                return;
                            // Finds the order numbered one higher in the same year and site. When
                            // there is none, nothing happens and this tab stays open.
                            Galvalia.Model.ccommande y = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandedate.Date.Year == (Entity).ccommandedate.Date.Year
                                && x.siteid==(Entity).siteid && x.ccommandenumero == (Entity).ccommandenumero + 1)
                                .FirstOrDefault();
                            if (y == null)
                                return;
                            id = String.Format("ccommande {0}", y.ccommandeid);
                           
                            MyClose();


                            view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, PrimaryKey = y.ccommandeid, IsSharedTreeRoot = false };
                            var dataContext = Create(null, view, id, null);
                            dataContext.ParentViewModel = this.ParentViewModel;

                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = dataContext }, String.Format("Nouveau Commande Vente {0}", y.ccommandenumero), id, null));



                            break;
                        }
                    case "previous":
                        {
                            if (IsNew())
                                return;
                            // Same as "next" with the number one lower; the order with number 0 is
                            // never found.
                            Galvalia.Model.ccommande y = mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandedate.Year == (Entity).ccommandedate.Year
                                && x.siteid==(Entity).siteid && x.ccommandenumero == (Entity).ccommandenumero - 1)
                                .FirstOrDefault();
                            if (y == null)
                                return;
                            id = String.Format("ccommande {0}", y.ccommandeid);
                            MyClose();
                        view = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.CreateNew, UnitOfWorkFactory = null, PrimaryKey = y.ccommandeid, IsSharedTreeRoot = false };
                        var dataContext = Create(null, view, id, null);
                        dataContext.ParentViewModel = this.ParentViewModel;

                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.ccommandeView() { DataContext = dataContext }, String.Format("Commande Vente {0}", y.ccommandenumero), id, null));




                            break;
                        }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads Entity after the payment window closes, so payment-related totals are read
        /// again.
        /// </summary>
        private void Creg_Closed(object sender, EventArgs e)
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
        /// Closes the document whose id is "Bon de commande" plus the order id, then opens a new
        /// document for this view model. Errors are shown in a message box.
        /// </summary>
        [Command]
        public void createNewDoc(object obj)
        {

            try
            {
                String documentid = "Bon de commande" + Entity.ccommandeid;
                DocumentManagerService.FindDocumentById(documentid).Close(true);
                var document = this.DocumentManagerService.CreateDocument(this);
                document.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the order through mycalcul.PrintMyccommande. "ccommande" passes false, false;
        /// "proforma" passes false, true; and "ccommande_sansprix" passes true, false. Other keys
        /// or a null entity print nothing.
        /// </summary>
        [Command]
        public void MyPrint(object obj) {
            try
                {
                if (Entity != null)
                    switch (obj.ToString())
                    {
                        case "ccommande":
                            mycalcul.PrintMyccommande(Entity,false,false);
                            break;
                        case "proforma":
                            mycalcul.PrintMyccommande(Entity, false, true);
                            break;
                        case "ccommande_sansprix":
                            mycalcul.PrintMyccommande(Entity, true,false);
                            break;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
