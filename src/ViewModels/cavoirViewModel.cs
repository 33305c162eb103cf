/*
 * Edits one cavoir record and its detcavoirs detail lines for a DevExpress WPF screen. Header
 * fields go through the base SingleObjectViewModel, and property setters such as Myclientid,
 * Mymodeid and Mysiteid copy their values into Entity. Detail lines are written through
 * short-lived departmentContext instances, using EF Core or raw SQL, and are then read back into
 * Listedets by remplirgriddet and myrefresh. getproduitbyid prices a new line from product,
 * client, promotion and tariff data, and addrowdet and editrowdet store it. After each reload,
 * OnEntityChanged compares the mode, client and site with the ancien* snapshots and may rewrite
 * the stored line amounts through recalculdet, recalcultarif or recalculsite.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Galvalia.Common;
using departmentContextDataModel = Galvalia.departmentContextDataModel;



using System.Windows.Forms;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using FastReport.Utils;
using Dapper;


using System.ComponentModel.DataAnnotations;

using Galvalia;
using DevExpress.Utils;
using DevExpress.Xpf.Core.Native;
using System.Data;
using System.Transactions;
using DevExpress.Mvvm.UI;
using System.Windows.Forms.Integration;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Core;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore.ValueGeneration.Internal;
using System.Dynamic;
using MimeKit;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels;

/// <summary>
/// The base class receives the unit of work factory plus the selectors x =&gt; x.cavoirs and x
/// =&gt; x.cavoirnumero. Entity, IsNew, LoadEntityByKey and SaveCore come from that base. Most
/// setters below write straight into Entity, so they expect Entity to be non-null when they are
/// assigned.
/// </summary>
public class cavoirViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.cavoir, long, departmentContextDataModel.IdepartmentContextUnitOfWork> {
    /// <summary>
    /// Backing list for the detail grid. remplirgriddet replaces the whole collection rather than
    /// editing it, so the row order always comes from the database ordre column.
    /// </summary>
    private ObservableCollection<Detailvente> _Listedets;
    private long? _Myproduitid;
    private bool _Isedit;
    /// <summary>
    /// Set by VerifPromo and read by getproduitbyid immediately after that call. VerifPromo resets
    /// it at its start, so the value only describes the product checked last.
    /// </summary>
    private bool iscurentpromo;
    private ObservableCollection<produitsview> _LookUpproduits;
    /// <summary>
    /// Copies of the selected client's solde and echeance. They are refreshed by the Myclientid
    /// setter and by myrefresh, never computed here.
    /// </summary>
    private decimal _MySolde;
    private decimal _MyEcheance;
    private int myetatid;
    private string mydescription;
    private bool _Mystate = true;
    private site selectedsite;
    private List<site> _Lookupsite;
    /// <summary>
    /// Field initializers run before the constructor body, so every instance starts on the current
    /// site from mydbinit.mysite until OnEntityChanged loads the entity's own siteid.
    /// </summary>
    private int _Mysiteid = mydbinit.mysite.siteid;
    /// <summary>
    /// The mode seen at the last snapshot. A value of 0 means no snapshot yet, and recalculdet then
    /// does nothing. Updateprix sets it to 99 so that the "mode changed" test passes.
    /// </summary>
    private int ancienmodeid;
    /// <summary>
    /// The "updateclient" right is read once, when the instance is built. OnEntityChanged uses it
    /// when deciding Nochangeclient.
    /// </summary>
    private bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
    /// <summary>
    /// Also read once at construction. Without this right, Nochangesite stays true even on a new
    /// entity.
    /// </summary>
    private bool updatesitevente = mydbinit.verifdroitbyname("updatesitevente");
    private int _Mymodestock;
    private string _LabelFacture = "";
    private int _Mytypefactureid;
    private List<typefacture> _Lookuptype;
    private bool _Showtypefacture = true;
    private typefacture selectedtypefacture;
    /// <summary>
    /// Client and site from the last snapshot. OnEntityChanged compares them with the reloaded
    /// values to decide whether to recalculate tariffs or sites, and 0 disables the comparison.
    /// </summary>
    private long ancienclientid;
    private int anciensiteid;
    /// <summary>
    /// The frame set by LoadFram. EditOrder navigates it to the detail view, and while it is null
    /// that tab cannot load.
    /// </summary>
    private Frame myfram;
    private int mymodeid;
    private long myclientid;
    private object selectedclient2;
    private client selectedclient;
    private modepiece selectedmode;
    private etatfacture selectedetat;
    /// <summary>
    /// Starts at 0 rather than null. The "take the client's employee" branch in the Myclientid
    /// setter only runs once something has assigned null, as OnEntityChanged does for an entity
    /// with no employeeid.
    /// </summary>
    private int? myemployeeid = 0;
    private employee selectedemployee;
    public int SelectedIndex { get; set; }
    public WindowState WindowState { get; set; }
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Print()
    {

    }

    /// <summary>
    /// Built through ViewModelSource.Create so that DevExpress produces its POCO proxy with
    /// generated notifications and commands. The constructor is protected, so callers such as
    /// CreateDocument must go through this factory.
    /// </summary>
    public static cavoirViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) {
        return ViewModelSource.Create(() => new cavoirViewModel(unitOfWorkFactory, parametre, docid));
    }
    /// <summary>
    /// When no factory is passed, the shared departmentContextDataModel factory is used. The
    /// parameter is forwarded directly to the base OnParameterChanged.
    /// </summary>
    protected cavoirViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cavoirs, x => x.cavoirnumero) {
        base.OnParameterChanged(parametre);
        // docid is the tab key that CreateDocument passes in, for example "cavoirViewNew" followed
        // by the date.
        Docid = docid;
        // True only when mydbinit.heightrow2 is positive; otherwise false.
        Mywidhrow2 = Galvalia.mydbinit.heightrow2 > 0;
    }
    /// <summary>
    /// Marks the entity as saved and reloads it by key. This matches the first half of myrefresh
    /// but leaves the client balance and ancien* snapshots alone. Any exception is caught and
    /// ignored.
    /// </summary>
    public void reload() {
        try {
            base.OnEntitySaved(Entity.cavoirid, Entity);
            base.LoadEntityByKey(Entity.cavoirid);
        } catch (Exception ex) {
        }
    }

    /// <summary>
    /// Opens the product history dialog for a line's product. It does nothing when prid is null or
    /// the product is not in LookUpproduits. typeid 2 and the current client and document ids are
    /// handed to historiqueproduitView.getparams.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void ShowMyJournal(long? prid = null) {
        try {
            if (prid == null) {
                return;
            }
            produitsview pr = LookUpproduits.Where((x => x.produitid == prid)).FirstOrDefault();
            if (pr == null) {
                return;
            }
            Galvalia.Views.historiqueproduitView myview = new Galvalia.Views.historiqueproduitView();
            Dictionary<string, object> dy = new Dictionary<string, object>();
            dy.Add("documentid", Entity.cavoirid);
            dy.Add("typeid", 2);
            dy.Add("Mytitle", "Historique Vente : " + pr.produitlibelle);
            dy.Add("prodid", prid);
            dy.Add("clientid", Myclientid);
            myview.getparams(dy);
            myview.ShowDialog();
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// The list is emptied first, so a new, unsaved entity shows an empty grid.
    /// </summary>
    public void remplirgriddet() {
        try {
            Listedets = new ObservableCollection<Detailvente>();
            if (base.IsNew()) {
                return;
            }
            // Rows are sorted by ordre descending, so the first row always holds the highest
            // ordre. addrowdet relies on this to number new lines, and Rorder relies on it to keep
            // the on-screen order. The mode flag modeaffichedetdocument is passed through to
            // Detailvente.GetInfocavoir.
            Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocavoir(mycontext.detcavoirviews.AsNoTracking().Where(x => x.documentid == Entity.cavoirid).OrderByDescending(x => x.ordre), Galvalia.mydbinit.modeaffichedetdocument));
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// Deletes detail lines in one of three ways. If prodidparent is positive, it removes line id
    /// together with every line of this cavoir whose produitid equals prodidparent. Otherwise, if
    /// deletebl found a linked group, it removes every line tied to any detcbr of the same cbr.
    /// Otherwise it removes only line id. The grid and entity are reloaded whether or not the
    /// delete succeeded.
    /// </summary>
    public void deleterowdet(long id, long prodidparent = 0, bool deletebl = false) {
        try {
            List<long> lsls = new List<long>();
            using (departmentContext ctxe = new departmentContext()) {
                try {
                    // The lookups run before the transaction. Line id gives its detcbrid, that row
                    // gives its cbrid, and all detcbrid values of that cbrid are collected. If any
                    // link is missing, lsls stays empty and the single-line delete runs.
                    if(deletebl) {
                        detcavoir rr = ctxe.detcavoirs.Where(x=>x.cavoirid == Entity.cavoirid && x.detcavoirid == id).FirstOrDefault();
                        if(rr!=null) {
                            detcbr rcbr = ctxe.detcbrs.Where(x=>x.detcbrid==rr.detcbrid).FirstOrDefault();
                            if(rcbr!=null)
                                lsls = ctxe.detcbrs.Where(x=>x.cbrid==rcbr.cbrid).Select(x=>x.detcbrid).ToList();

                        }
                    }
                    // The three delete paths share one transaction. Any exception rolls it back
                    // and is then swallowed.
                    ctxe.Database.BeginTransaction();
                    // prodidparent takes precedence over deletebl. When both are given, the
                    // collected cbr group is ignored.
                    if(prodidparent > 0) {
                        ctxe.Database.ExecuteSqlRaw("delete from detcavoirs where cavoirid={0} and ( detcavoirid={1} or produitid={2})", Entity.cavoirid, id, prodidparent);
                    } else if(lsls!=null && lsls.Count>0) {
                        // Lines with a null detcbrid are excluded before the cast, so only lines
                        // linked to the collected group are removed.
                        List<detcavoir> details = ctxe.detcavoirs.Where(x=>x.cavoirid == Entity.cavoirid && x.detcbrid != null && lsls.Contains((long)x.detcbrid)).ToList();
                        if(details!=null && details.Count>0) {
                            ctxe.detcavoirs.RemoveRange(details);
                            ctxe.SaveChanges();
                        }
                    } else
                        ctxe.Database.ExecuteSqlRaw("delete from detcavoirs where cavoirid={0} and detcavoirid={1}", Entity.cavoirid, id);
                    ctxe.Database.CommitTransaction();
                } catch(Exception ex) {
                    ctxe.Database.RollbackTransaction();
                }
            }
            // The grid is rebuilt from the database and the header is reloaded, so totals the
            // database recomputed show up.
            remplirgriddet();
            myrefresh();
        } catch (Exception ex) {

        }
    }
    /// <summary>
    /// Returns qtestock plus qtestock2 for the product at the current Mysiteid. For example, 5 and
    /// 2 give 7. When id2 is given, the row must also match produit2id. It returns 0 when no row is
    /// found or the query fails.
    /// </summary>
    private decimal getstockbyid(long id, long? id2 = null) {
        try {
            // When id2 is null, the conditional makes the produit2id term true, so only product
            // and site filter the row.
            stock st = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();
            if (st != null) {
                return st.qtestock + st.qtestock2;
            }
        } catch (Exception ex) {
        }
        return 0;
    }
    /// <summary>
    /// Looks up the client's discount for the product's sous-famille, and only if none exists, for
    /// its famille. It returns 0 when neither exists, and getproduitbyid then uses that 0 in mode
    /// 2.
    /// </summary>
    private decimal getremisebyfamille(produitsview prr) {
        try {
            tarifclientdet tcl = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();
            if (tcl != null) {
                return tcl.remise;
            }
            tcl = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
            if (tcl != null) {
                return tcl.remise;
            }
        } catch (Exception ex) {
        }
        return 0;
    }
    /// <summary>
    /// Picks a quantity-band discount for the product. It first looks for a band with qte1 ≤ q ≤
    /// qte2, and if none fits, uses the band with the largest qte1 not above q. With bands 1–9 at
    /// 5% and 10–49 at 10%, q = 5 gives 5%, and q = 60 gives 10% through the fallback.
    /// </summary>
    private decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte) {
        try {

            if (SelectedProduct == null) {
                return 0;
            }
            tarifproduitdet tcl = mydbinit.mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault();
            if (tcl != null) {
                return tcl.remise;
            } else {
                // The fallback covers quantities above every upper bound. Ordering qte1 descending
                // selects the nearest band below q.
                tcl = Galvalia.mydbinit.mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault();
                if (tcl != null) {
                    return tcl.remise;
                }
            }
        } catch (Exception ex) {
        }
        return 0;
    }
    /// <summary>
    /// Returns the promotion rate for a product, or 0. The product's own active promotion wins when
    /// its remiseduau is positive and today falls within its optional start and end dates.
    /// Otherwise the active promo codes are checked in the order the query returns them. A public
    /// code applies to every product; a non-public code applies when one of its modeid 0 details
    /// matches the product's groupe, famille or sous-famille. The first match stops the search.
    /// </summary>
    private decimal VerifPromo(produitsview SelectedProduct) {

        decimal remisepromo = 0;
        // Cleared on every call so that a promotion found for an earlier product cannot carry
        // over.
        iscurentpromo = false;
        try {
            if (SelectedProduct == null) {
                return remisepromo;
            }
            if (SelectedProduct.promoactif && SelectedProduct.promoactif) {
                if (SelectedProduct.remiseduau > 0) {
                    if ((SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now) && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now)) {
                        remisepromo = SelectedProduct.remiseduau;
                        iscurentpromo = true;
                        return remisepromo;
                    }
                }
            }
            // A null datedebut or datefin means that side of the period is open. Codes with a zero
            // or negative remiseduau are never considered.
            List<codepromo> codes = Galvalia.mydbinit.mycontext.codepromos.AsNoTracking().Where(x => x.promoactif == true && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
            foreach (codepromo pp in codes) {

                if (pp.promopublic) {
                    remisepromo = pp.remiseduau;
                    iscurentpromo = true;
                    break;
                }

                // det is still a query, so each detail test below sends its own database query.
                var det = Galvalia.mydbinit.mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0);

                // The groupe test only runs when the product has a groupeid. The famille and
                // sous-famille tests always run.
                if (SelectedProduct.groupeid != null) {

                    var detx = det.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault();
                    if (detx != null) {
                        remisepromo = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                }
                var det2 = det.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault();
                if (det2 != null) {
                    remisepromo = pp.remiseduau;
                    iscurentpromo = true;
                    break;
                }
                var det3 = det.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault();
                if (det3 != null) {
                    remisepromo = pp.remiseduau;
                    iscurentpromo = true;
                    break;
                }


            }

        } catch (Exception ex) {
        }
        return remisepromo;
    }
    public void editBuPipup(Detailvente vv) {
        try {
        } catch (Exception ex) {

        }
    }

    /// <summary>
    /// Rewrites ordre for every row of Listedets in the detail table chosen by Mytypeid, which maps
    /// each business type to a table and key column. The first grid row gets Listedets.Count and
    /// each later row one less. With 3 rows, the values are 3, 2, 1. Because remplirgriddet sorts
    /// descending, the reloaded grid keeps the order shown on screen.
    /// </summary>
    public void Rorder(int Mytypeid) {
        try {
            if (!(Listedets.Any()))
                return;
            string mytable = "", detfield = "";
            switch (Mytypeid) {
                case (int)GalvaliaEnumProperty.GetBusinessType.devis:
                    mytable = "detcdeviss";
                    detfield = "detcdevisid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.commande:
                    mytable = "detccs";
                    detfield = "detccid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.bl:
                    mytable = "detcbls";
                    detfield = "detcblid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.factureclient:
                    mytable = "detcfactures";
                    detfield = "detcfactureid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.br:
                    mytable = "detcbrs";
                    detfield = "detcbrid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.cavoir:
                    mytable = "detcavoirs";
                    detfield = "detcavoirid";
                    break;
                case (int)GalvaliaEnumProperty.GetBusinessType.ticket:
                    mytable = "detctickets";
                    detfield = "detcticketid";
                    break;
            }
            using (departmentContext ctxe = new departmentContext()) {
                try {
                    // Numbering counts down from the row count, so the last row always gets 1 and
                    // ordre stays positive.
                    int index = Listedets.Count;
                    ctxe.Database.BeginTransaction();
                    foreach (Detailvente det in Listedets) {
                        ctxe.Database.ExecuteSqlRaw("update " + mytable + " set ordre={0} where " + detfield + "={1}", index, det.id);
                        index--;
                    }
                    ctxe.Database.CommitTransaction();
                } catch (Exception ex) {
                    ctxe.Database.RollbackTransaction();
                }
            }
            // The grid is reloaded even when the update rolled back, and then shows the stored
            // order.
            remplirgriddet();

        } catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    /// <summary>
    /// Equality is by reference, so only assigning a different collection raises the notification.
    /// Changes inside the collection do not.
    /// </summary>
    public ObservableCollection<Detailvente> Listedets {
        get {
            return _Listedets;
        }
        set {
            if (_Listedets == value)
                return;
            _Listedets = value;
            this.RaisePropertyChanged(x => x.Listedets);
        }
    }
    public long? Myproduitid {
        get {
            return _Myproduitid;
        }
        set {
            if (_Myproduitid == value)
                return;
            _Myproduitid = value;
            this.RaisePropertyChanged(x => x.Myproduitid);
        }
    }
    /// <summary>
    /// The getter recomputes the value from IsNew on every read, so a value assigned through the
    /// setter only lasts until the next get.
    /// </summary>
    public bool Isedit {
        get {
            _Isedit = !base.IsNew();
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
    /// Stores a new detail line from the row the grid is editing. Unless the line is a promotion, a
    /// discount strictly between 0 and 100 is checked against the product's remise_max, the
    /// client's plafonremise and the current user's plafonremise, where a ceiling of 0 means no
    /// limit. For example, remise 15 with remise_max 10 shows the message and nothing is saved. The
    /// product is expected to be in LookUpproduits and Selectedclient to be set.
    /// </summary>
    public void addrowdet(Detailvente rr) {
        try {

            if (!rr.ispromo && rr.remise > 0 && rr.remise < 100) {
                produitsview pr = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (pr.remise_max > 0 && pr.remise_max < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + pr.remise_max.ToString("0.###"));
                    return;
                }
                if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                    return;
                }
                if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                    return;
                }
            }

            // When merging of quantities is on and the mode is not 2, adding a product already
            // saved on the note increases the quantity of that line instead of creating a new one.
            // The match is made on rr.produitid.
            if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2) {
                // Only saved lines, those with a non-null id, are merge targets. The row being
                // typed has no id yet.
                Detailvente vvd = _Listedets.Where(x => x.produitid==rr.produitid && x.id !=null ).FirstOrDefault();
                if (vvd != null) {
                    // If the user declines, the grid is reloaded, which drops the unsaved row.
                    if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes) {

                        remplirgriddet();
                        return;
                    }


                    // The merged line's totals are recomputed from the new quantity. For example,
                    // 2 + 3 = 5 at prixht 10 with remise 10 and remise2 0 gives totalht 50 and
                    // totalhtnet 45.
                    vvd.qte = vvd.qte+rr.qte;
                    vvd.totalht =   vvd.qte*vvd.prixht ;
                    vvd.totalhtnet = vvd.totalht* (1-(vvd.remise/100)) * (1-(vvd.remise2/100));
                    vvd.totalttc =  vvd.prixttc * vvd.qte;
                    vvd.totalttcnet =  vvd.totalttc* (1-(vvd.remise/100)) * (1-(vvd.remise2/100));
                    vvd.prixttcnet = vvd.prixttc* (1-(vvd.remise/100)) * (1-(vvd.remise2/100));
                    // editrowdet stores the merged values and checks the discount ceilings again.
                    // remplirgriddet then shows the stored state.
                    editrowdet(vvd);
                    remplirgriddet();
                    return;
                }
            }

            using (departmentContext ctxe = new departmentContext()) {
                try {
                    decimal vtva, vtaxe2, vtaxe1;
                    // TVA is charged on the net amount grossed up by dc and fodec. With totalhtnet
                    // 100, dc 1, fodec 1 and tva 19, vtva = 100 × 1.02 × 0.19 = 19.38, while
                    // vtaxe1 and vtaxe2 are each 1.
                    vtva = rr.totalhtnet * ((1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100));
                    vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                    // The first row carries the highest ordre, so the new line gets that value
                    // plus 1. This puts it at the top after the descending reload. An empty list
                    // gives 1.
                    Detailvente rfirst = Listedets.FirstOrDefault();
                    int maxordre = 1;
                    if(rfirst!=null) {
                        maxordre = rfirst.ordre + 1;
                    }
                    // Site, date and modestock come from the header, not from the row, so every
                    // line follows the document's current values.
                    ctxe.detcavoirs.Add(new detcavoir() {
                        cavoirid = Entity.cavoirid,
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
                        ttcnet = rr.prixttcnet,
                        remise = rr.remise,
                        remise2 = rr.remise2,
                        tva = rr.tva,
                        vtva = vtva,
                        taxe1 = rr.dc,
                        vtaxe1 = vtaxe1,
                        taxe2 = rr.fodec,
                        vtaxe2 = vtaxe2,
                        siteid = Mysiteid,
                        date = Entity.cavoirdate,
                        description = rr.description,
                        ordre  =maxordre,
                        prodid = rr.prodid,
                        ttcachat = rr.ttcachat,
                        htachat = rr.htachat,
                        modestock = Entity.modestock
                    });
                    // An insert error is swallowed. The reload that follows then simply does not
                    // show the row.
                    ctxe.SaveChanges();
                } catch (Exception ex) {
                }
            }

            // The grid and the header are reloaded so that the new line and any header totals the
            // database recomputed become visible.
            remplirgriddet();
            myrefresh();
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// Updates the stored line matching rr.id within this cavoir, after the same discount-ceiling
    /// checks as addrowdet. Only amounts, quantity, discounts and description are written. The rate
    /// columns tva, taxe1 and taxe2 keep their stored values. Only the header is reloaded here;
    /// callers that need the grid reloaded do it themselves.
    /// </summary>
    public void editrowdet(Detailvente rr) {
        try {

            if (!rr.ispromo && rr.remise > 0 && rr.remise < 100) {
                produitsview pr = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (pr.remise_max > 0 && pr.remise_max < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + pr.remise_max.ToString("0.###"));
                    return;
                }
                if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                    return;
                }
                if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise) {
                    DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                    return;
                }
            }

            using (departmentContext ctxe = new departmentContext()) {
                try {
                    decimal vtva, vtaxe2, vtaxe1;
                    vtva = rr.totalhtnet * ((1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100));
                    vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                    // Filtering on cavoirid as well means an id belonging to another document
                    // matches nothing, and nothing is updated.
                    detcavoir m = ctxe.detcavoirs.Where(x => x.detcavoirid == rr.id && x.cavoirid == Entity.cavoirid).FirstOrDefault();
                    if (m != null) {
                        m.vtva = vtva;
                        m.vtaxe1 = vtaxe1;
                        m.vtaxe2 = vtaxe2;
                        m.qte = rr.qte;
                        m.ht = rr.prixht;
                        m.ttc = rr.prixttc;
                        m.totalht = rr.totalht;
                        m.totalhtnet = rr.totalhtnet;
                        m.totalttc = rr.totalttc;
                        m.totalttcnet = rr.totalttcnet;
                        m.ttcnet = rr.prixttcnet;
                        m.remise = rr.remise;
                        m.remise2 = rr.remise2;
                        m.description = rr.description;
                        // m is already tracked by this context. Setting its state to Modified
                        // marks every property as changed, so the update writes all of its
                        // columns.
                        ctxe.detcavoirs.Attach(m);
                        ctxe.Entry(m).State = EntityState.Modified;
                        ctxe.SaveChanges();
                    }
                } catch (Exception ex) {
                }
            }

            myrefresh();
        } catch (Exception ex) {
        }
    }

    private void Pdet_Closed(object sender, EventArgs e) {
        try {
            remplirgriddet();
            myrefresh();
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// Attached to the editmultiple dialog in getproduitbyid. When that dialog closes, the header
    /// and grid are reloaded to pick up the lines it changed.
    /// </summary>
    private void Me_Closed(object sender, EventArgs e) {
        try {
            myrefresh();
            remplirgriddet();
        } catch (Exception ex) {
        }
    }

    /// <summary>
    /// The last product priced by getproduitbyid. It is cleared when the id is not found.
    /// </summary>
    public produitsview SelectedProduct { get; set; }
    /// <summary>
    /// Fills vv for product id with a quantity of 1. When mydbinit.Istaillecouleur is on, it opens
    /// editmultiple instead and returns without touching vv. Unknown ids clear the row's product
    /// fields.
    /// </summary>
    public void getproduitbyid(long? id, in Detailvente vv) {
        try {
            if (vv == null) {
                return;
            }
            produitsview pr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
            decimal myht = 0, myremise = 0, myttc = 0;
            int? tarifid = null;
            if (pr != null) {
                // The dialog receives the header date, site and document id. Its Closed event
                // reloads the grid through Me_Closed.
                if (mydbinit.Istaillecouleur) {
                    Galvalia.Views.editmultiple form = new Galvalia.Views.editmultiple((DateTime)Entity.cavoirdate, 2, pr.produitid, Entity.cavoirid, false, false, Mysiteid, null, 0, pr);
                    form.Closed += Me_Closed;
                    form.ShowDialog();
                    return;
                }
                SelectedProduct = pr;
                myht = pr.ht_vente;
                myttc = pr.ttc_vente;
                // The starting discount is the client's remise plus the product's remise_vente.
                // For example, 5 + 3 gives 8.
                myremise = Selectedclient.remise + pr.remise_vente;
                // A matching promotion replaces the default discount and marks the line so the
                // discount ceilings do not apply to it.
                if (mydbinit.ispromotion) {
                    var promoremise = VerifPromo(pr);
                    if (promoremise > 0) {
                        myremise = promoremise;
                        vv.ispromo = true;
                    }
                }

                // Tariff rules run only when no promotion applied. iscurentpromo is reset by
                // each VerifPromo call.
                if (!(iscurentpromo && myremise > 0)) {
                    // Only one tariff rule applies, checked in this order. Mode 2 replaces the
                    // discount with the family discount, which can be 0. Mode 1 uses the client's
                    // tariff grid or the client's own price line. ismultitarif switches to the
                    // second price columns. remisebyinterval uses the quantity band for 1.
                    if (mydbinit.modemultitarif == 2) {
                        myremise = getremisebyfamille(pr);
                    } else if (mydbinit.modemultitarif == 1) {
                        tarifid = Selectedclient.tarifid;
                        if (tarifid != null) {
                            produittarif pt = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                            if (pt != null) {
                                myht = pt.ht;
                                myremise = pt.remise;
                                myttc = pt.ttc;
                            }
                        } else {
                            tarifclientdet tcl = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                            if (tcl != null) {
                                myht = tcl.ht;
                                myremise = tcl.remise;
                                myttc = tcl.ttc;
                            }
                        }
                    } else if (mydbinit.ismultitarif) {
                        // Only tariffs above 1 switch to ht_vente2 and ttc_vente2. The discount
                        // again adds the client's remise, this time to remise_vente2.
                        tarifid = Selectedclient.tarifid;
                        if (tarifid != null && tarifid > 1) {
                            myht = SelectedProduct.ht_vente2;
                            myttc = SelectedProduct.ttc_vente2;
                            myremise = Selectedclient.remise + SelectedProduct.remise_vente2;
                        }
                    } else if (mydbinit.remisebyinterval) {
                        // A new line always starts at quantity 1, so only bands covering 1 apply
                        // here.
                        myremise = Verifremisebyinterval(pr, 1);
                    }

                }

                // The rates are taken from the product first and then zeroed below according to
                // the payment mode.
                vv.dc = pr.dcvente;
                vv.fodec = pr.fodecvente;
                vv.tva = pr.tvavente;
                // Selectedmode is loaded from Mymodeid only when it is null. Once set, it stays as
                // it is.
                if (Selectedmode == null) {
                    modepiece mode = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                    if (mode != null) {
                        Selectedmode = mode;
                    } else {
                        Selectedmode = null;
                    }
                }
                // Both istva and istaxe set means no taxes at all, so ttc equals ht. istva alone
                // drops TVA but keeps dc and fodec. istaxe alone drops dc and fodec but keeps TVA.
                // With neither flag, the price list's ttc stays.
                bool iswithtva = Selectedmode != null && Selectedmode.istva;
                bool iswithfodec = Selectedmode != null && Selectedmode.istaxe;
                if (iswithtva == true && iswithfodec == true) {
                    myttc = myht;
                    vv.tva = 0;
                    vv.dc = 0;
                    vv.fodec = 0;
                } else if (iswithtva == true) {
                    // With ht 100, dc 1 and fodec 1, this gives ttc 102. In the istaxe-only case
                    // below, with tva 19, ttc is 119.
                    myttc = myht * (1 + ((pr.fodecvente + pr.dcvente) / 100));
                    vv.tva = 0;
                } else if (iswithfodec == true) {
                    myttc = myht * (1 + (pr.tvavente / 100));
                    vv.fodec = 0;
                    vv.dc = 0;
                }
                Myproduitid = pr.produitid;
                vv.produitid = Myproduitid;
                vv.libelle = pr.produitlibelle;
                vv.code = pr.produitcode;
                vv.reference = pr.reference;
                vv.prixht = myht;
                vv.remise = myremise;
                vv.remise2 = 0;
                vv.prixttc = myttc;
                vv.taxefamilleid = pr.taxefamilleid;
                // Every line priced here starts at quantity 1, so unit and total amounts are
                // equal.
                vv.qte = 1;
                vv.totalht = myht;
                vv.totalhtnet = myht * (1 - (myremise / 100));
                vv.totalttc = myttc;
                // The net TTC compounds discount, then dc plus fodec, then TVA. With ht 100,
                // remise 10, dc 1, fodec 1 and tva 19, it is 90 × 1.02 × 1.19 = 109.242.
                vv.totalttcnet = (myht * (1 - (myremise / 100))) * (1 + ((vv.dc + vv.fodec) / 100)) * (1 + (vv.tva / 100));
                vv.prixttcnet = vv.totalttcnet;
                // The cost base is cout_revient for typeproduitid 3. Otherwise it is dernachat
                // when positive, and failing that ht_achat less remise_achat. It is then grossed
                // up by dc plus fodec. For example, ht_achat 50, remise_achat 10 and dc plus fodec
                // 2 give 45 × 1.02 = 45.9. The TTC cost also adds TVA.
                decimal myhtachat = (pr.typeproduitid == 3 ? pr.cout_revient : (pr.dernachat > 0 ? pr.dernachat : pr.ht_achat * (1 - (pr.remise_achat / 100)))) * (1 + ((vv.dc + vv.fodec) / 100));
                decimal myttcachat = (pr.typeproduitid == 3 ? pr.cout_revient * (1 + ((vv.dc + vv.fodec) / 100)) * (1 + (vv.tva / 100)) : (pr.dernachat > 0 ? pr.dernachat : pr.ht_achat * (1 - (pr.remise_achat / 100))) * (1 + ((vv.dc + vv.fodec) / 100)) * (1 + (vv.tva / 100)));
                vv.htachat = myhtachat;
                vv.ttcachat = myttcachat;
                // Stock is read for the current Mysiteid without a produit2id filter.
                vv.qtestock = getstockbyid(pr.produitid);
            } else {
                // For an unknown product, every field that the found branch set is cleared, except
                // qte, ispromo and the purchase costs.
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
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// Resolves typed text to a product in LookUpproduits, ignoring case. It matches produitcode,
    /// reference or barcode2, and also produitid when the text parses as a long, so "123" can match
    /// either a code or id 123. The first match in code order wins. Empty text clears Myproduitid;
    /// text with no match leaves it unchanged.
    /// </summary>
    public void setproduitbycode(string code) {
        try {
            if (string.IsNullOrEmpty(code)) {
                Myproduitid = null;
                return;
            }
            bool result = long.TryParse(code, out long resultid);
            produitsview pr = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (result && x.produitid == resultid)).FirstOrDefault();
            if (pr != null) {
                Myproduitid = pr.produitid;
            }
        } catch (Exception ex) {

        }
    }
    /// <summary>
    /// Loaded on first read with only isvente products, ordered by produitcode. Later reads reuse
    /// that list until remplirproduit replaces it.
    /// </summary>
    public ObservableCollection<produitsview> LookUpproduits {
        get {
            if (_LookUpproduits == null) {
                _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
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
    /// Reloads the product list from the database, for example after a product is created from
    /// CreateDocument.
    /// </summary>
    public void remplirproduit() {
        try {
            LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
            this.RaisePropertyChanged(x => x.LookUpproduits);
        } catch (Exception ex) {
        }
    }

    /// <summary>
    /// Rewrites the stored prices of every line from the current product sheet. Lines whose product
    /// has ht_vente 0 or less are skipped. It does nothing when Nochangeclient is set or the user
    /// answers No. Quantities and discounts are kept, while rates and taxes come from the product.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Updateprix() {
        try {
            if (Nochangeclient) {
                return;
            }
            if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les prixs selon les fiches des produits", MessageBoxButton.YesNo) == MessageBoxResult.No) {
                return;
            }
            decimal pvht = 0, vtva = 0, vdc = 0, vfodec = 0, myttc = 0, mytva = 0, mydc = 0, myfodec = 0, tfoodechtnet = 0, ttcnet = 0;
            using (departmentContext ctxe = new departmentContext()) {
                try {
                    // The lines are tracked, but their new values are written through
                    // ExecuteSqlRaw. The in-memory changes are never saved by the context.
                    var dets = ctxe.detcavoirs.Where(x => x.cavoirid == Entity.cavoirid).ToList();
                    ctxe.Database.BeginTransaction();
                    foreach (detcavoir dd in dets) {
                        produit pr = ctxe.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                        if (pr.ht_vente > 0) {
                            mydc = pr.dcvente;
                            myfodec = pr.fodecvente;
                            pvht = pr.ht_vente;
                            // Taxes are computed on the net amount. With ht_vente 10, qte 10,
                            // remise 10, remise2 0, dc 1, fodec 1 and tva 19, totalht is 100,
                            // totalhtnet 90, vdc and vfodec each 0.9, the base for TVA 91.8, vtva
                            // 17.442 and totalttcnet 109.242.
                            dd.totalht = (pvht  )*dd.qte;
                            dd.totalhtnet = dd.totalht * (1 -(  dd.remise/100)) * (1-(dd.remise2/100));
                            vdc = dd.totalhtnet* (mydc / 100);
                            tfoodechtnet = dd.totalhtnet ;
                            vfodec = tfoodechtnet * (myfodec / 100);
                            tfoodechtnet = tfoodechtnet * (1 + (myfodec / 100) + (mydc / 100));
                             mytva = pr.tvavente;
                            
                            vtva = tfoodechtnet * (mytva / 100);
                                tfoodechtnet = tfoodechtnet * (1 + (mytva / 100));
                            
                            // totalttc adds the taxes to the gross totalht. In the example it is
                            // 100 + 0.9 + 0.9 + 17.442 = 119.242.
                            myttc = (dd.totalht + vdc + vfodec + vtva);
                            // ttcnet is computed from the new unit price pvht.
                            ttcnet = pvht * (1 + (mydc / 100) + (myfodec / 100)) * (1 + (mytva / 100));
                            
                            // The ttc column gets the unit price with taxes, 10 × 1.02 × 1.19 =
                            // 12.138 in the example.
                            ctxe.Database.ExecuteSqlRaw("update detcavoirs set ht={0},totalht={1},totalhtnet={2}, taxe1={3},taxe2={4},tva={5},vtaxe1={6},vtaxe2={7},vtva={8},ttc={9},totalttc={10},totalttcnet={11} where detcavoirid={12}", pvht, dd.totalht, dd.totalhtnet, mydc, myfodec, mytva, vdc, vfodec, vtva, ttcnet, myttc, tfoodechtnet, dd.detcavoirid);
                        }
                    }
                    ctxe.Database.CommitTransaction();

                } catch (Exception ex) {
                    ctxe.Database.RollbackTransaction();
                }
            }
            // The fake previous mode makes recalculdet apply the current payment mode to the
            // freshly priced lines, unless Mymodeid is itself 99. recalculdet also reloads the
            // header.
            ancienmodeid = 99;
            recalculdet();
        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Opens the email dialog preset for this cavoir with typeid 6, the number in the title and
    /// subject, and the client id. When the dialog closes, Rr_Closed reloads the header.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void SendEmail() {
        try {
            Galvalia.Views.masteremail myview = new Galvalia.Views.masteremail();
            Galvalia.Views.masteremailViewModel myviewmodel = new Galvalia.Views.masteremailViewModel(myview);
            Dictionary<string, object> dy = new Dictionary<string, object>();
            dy.Add("documentid", Entity.cavoirid);
            dy.Add("Mytitle", "Envoi Email Avoir Client N° : " + Entity.cavoirnumero.ToString());
            dy.Add("typeid", 6);
            dy.Add("Myobjet", "Avoir N° : " + Entity.cavoirnumero.ToString());
            dy.Add("clientid", Entity.clientid);
            myviewmodel.getparams(dy);
            myview.DataContext = myviewmodel;
            myview.Closed += Rr_Closed;
            myview.ShowDialog();
        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }
    }

    private void Rr_Closed(object sender, EventArgs e) {
        try {
            myrefresh();
        } catch (Exception ex) {
        }
    }
    public bool Mywidhrow2 { get; set; }
    /// <summary>
    /// Only forwards to the base, so parameter handling is unchanged.
    /// </summary>
    protected override void OnParameterChanged(object parameter) {
        base.OnParameterChanged(parameter);
    }
    /// <summary>
    /// Goes back to the first tab and reloads the entity. Clearing Loadeddetail before EditOrder(0)
    /// forces the detail grid or frame to be rebuilt instead of reusing the loaded one.
    /// </summary>
    public void myrefreshTab() {
        try {
            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();
            Loadeddetail = false;
            EditOrder(0);
        } catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Opens the cloning window maximized for this cavoir id. When it closes, the whole tab is
    /// refreshed through myrefreshTab.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Cloner(object obj) {
        try {
            Galvalia.Views.clonageView ff = new clonageView(new Dictionary<string, object> {{"cavoir",Entity.cavoirid}});
            ff.WindowState = WindowState.Maximized;
            ff.Closed += delegate(object sender, EventArgs e) {
                myrefreshTab();
            };
            ff.ShowDialog();
        } catch(Exception ex) {
            DXMessageBox.Show("Erreur",ex.Message);
        }
    }
    /// <summary>
    /// Takes the snapshots before the reload, so OnEntityChanged after the reload sees the same
    /// mode, client and site and does not recompute lines. The client's solde and echeance are then
    /// read again from the database. Exceptions are ignored.
    /// </summary>
    public void myrefresh() {
        try {
            ancienmodeid = Mymodeid;
            ancienclientid = Myclientid;
            anciensiteid = Mysiteid;
            // Marking the entity saved and reloading it by key picks up values the database
            // changed, such as totals.
            base.OnEntitySaved(Entity.cavoirid, Entity);
            base.LoadEntityByKey(Entity.cavoirid);
            // A clientid of 0 or less leaves the previous balance on screen.
            if (Myclientid > 0) {
                client cli = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (cli != null) {
                    MySolde = cli.solde;
                    this.RaisePropertyChanged(x => x.MySolde);
                    MyEcheance = cli.echeance;
                    this.RaisePropertyChanged(x => x.MyEcheance);
                }
            }
        } catch (Exception ex) {
        }
    }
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
    public decimal MyEcheance {
        get {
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
    /// No equality check, so every assignment raises the notification. OnEntityChanged sets it to
    /// IsNew.
    /// </summary>
    public bool Mystate {
        get {
            return _Mystate;
        }
        set {
            _Mystate = value;
            this.RaisePropertyChanged(vm => vm.Mystate);
        }
    }
    /// <summary>
    /// Set in OnEntityChanged. When true, Updateprix does nothing.
    /// </summary>
    public bool Nochangeclient { get; set; }
    /// <summary>
    /// Each change is copied into Entity.etatfactureid, so it needs a loaded entity.
    /// </summary>
    public int Myetatid {
        get {
            return myetatid;
        }
        set {
            if (myetatid == value)
                return;
            myetatid = value;
            this.RaisePropertyChanged(x => x.Myetatid);
            Entity.etatfactureid = Myetatid;
        }
    }
    /// <summary>
    /// Unlike the other setters, this one notifies and writes Entity.description even when the
    /// value is unchanged.
    /// </summary>
    public string Mydescription {
        get {
            return mydescription;
        }
        set {
            if (mydescription != value) {
                mydescription = value;
            }
            this.RaisePropertyChanged(x => x.Mydescription);
            Entity.description = Mydescription;
        }
    }
    /// <summary>
    /// Values of 0 or below stay local and are not written to Entity. SaveCore then uses the
    /// default site for a new record. Changing the site here does not move the lines; recalculsite
    /// does that after the next reload.
    /// </summary>
    public int Mysiteid {
        get {
            return _Mysiteid;
        }
        set {
            if (_Mysiteid == value)
                return;
            _Mysiteid = value;
            this.RaisePropertyChanged(x => x.Mysiteid);
            if (_Mysiteid > 0) {
                Entity.siteid = Mysiteid;
            }
        }
    }
    public site Selectedsite {
        get {
            return selectedsite;
        }
        set {
            if (selectedsite == value)
                return;
            selectedsite = value;
            this.RaisePropertyChanged(x => x.Selectedsite);
        }
    }
    /// <summary>
    /// Loaded once, and only after Entity exists. Before that the getter returns null.
    /// </summary>
    public List<site> Lookupsite {
        get {
            if (Entity != null && _Lookupsite == null) {
                _Lookupsite = mycontext.sites.ToList();

            }
            return _Lookupsite;
        }
        set {
            if (_Lookupsite == value)
                return;
            _Lookupsite = value;
            this.RaisePropertyChanged(x => x.Lookupsite);
        }
    }
    public bool Showsite { get; set; }
    public virtual string TileEdit { get; set; }
    public bool Nochangesite { get; set; }
    public bool Showmodestock { get; set; }
    /// <summary>
    /// Every change is copied to Entity.modestock, and addrowdet stamps new lines with that value.
    /// </summary>
    public int Mymodestock {
        get {
            return _Mymodestock;
        }
        set {
            if (_Mymodestock == value)
                return;
            _Mymodestock = value;
            this.RaisePropertyChanged(x => x.Mymodestock);
            Entity.modestock = Mymodestock;
        }
    }
    public string LabelFacture {
        get {
            return _LabelFacture;
        }
        set {
            _LabelFacture = value;
            this.RaisePropertyChanged(vm => vm.LabelFacture);
        }
    }
    public bool Showtypefacture {
        get {
            return _Showtypefacture;
        }
        set {
            _Showtypefacture = value;
            this.RaisePropertyChanged(vm => vm.Showtypefacture);
        }
    }
    /// <summary>
    /// Positive ids are written to Entity.typefactureid. If Selectedtypefacture at that moment has
    /// a positive modeid that exists in Lookupmode, Mymodeid switches to it. The mode therefore
    /// follows whatever type is selected when the id arrives, and 0 changes neither the entity nor
    /// the mode.
    /// </summary>
    public int Mytypefactureid {
        get {
            return _Mytypefactureid;
        }
        set {
            if (_Mytypefactureid == value)
                return;
            _Mytypefactureid = value;
            this.RaisePropertyChanged(x => x.Mytypefactureid);
            if (_Mytypefactureid > 0) {
                Entity.typefactureid = Mytypefactureid;
            }
            if (Mytypefactureid > 0) {
                try {
                    if (Selectedtypefacture != null && Selectedtypefacture.modeid > 0) {
                        Galvalia.Model.modepiece mode = Lookupmode.Entities.Where(x => x.modepieceid == Selectedtypefacture.modeid).FirstOrDefault();
                        if (mode != null) {
                            Mymodeid = mode.modepieceid;
                            this.RaisePropertyChanged(x => x.Mymodeid);
                        }
                    }
                } catch (Exception ex) {

                }
            }
        }
    }
    public List<typefacture> Lookuptype {
        get {
            if (Entity != null && _Lookuptype == null) {
                _Lookuptype = mycontext.typefactures.ToList();

            }
            return _Lookuptype;
        }
        set {
            if (_Lookuptype == value)
                return;
            _Lookuptype = value;
            this.RaisePropertyChanged(x => x.Lookuptype);
        }
    }
    public typefacture Selectedtypefacture {
        get {
            return selectedtypefacture;
        }
        set {
            if (selectedtypefacture == value)
                return;
            selectedtypefacture = value;
            this.RaisePropertyChanged(x => x.Selectedtypefacture);
        }
    }
    /// <summary>
    /// Runs after each entity load. It sets the UI flags and titles, pushes the entity's client,
    /// mode, site, stock mode, state, type, description and employee into the view model, and may
    /// recompute stored lines. Recalculation happens only when an ancien* snapshot is positive and
    /// differs from the new value. The snapshots are taken again afterwards, so each change is
    /// handled once.
    /// </summary>
    protected override void OnEntityChanged() {
        try {
            base.OnEntityChanged();
            // The type selector is shown only when a default typefactureid is configured.
            Showtypefacture = mydbinit.typefactureid > 0;
            this.RaisePropertyChanged(vm => vm.Showtypefacture);
            Mystate = base.IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (Entity != null && base.Repository.HasPrimaryKey(Entity)) {
                // A saved cavoir locks its client when it has an acompte, or when it has
                // quantities and either the user lacks "updateclient" or a cbrid is set. For
                // example, acompte 0, totalqte 3 and no right gives true.
                Nochangeclient = (!base.IsNew() && (Entity.acompte > 0 || (Entity.totalqte > 0 && (notupdateclient || Entity.cbrid != null))));
                this.RaisePropertyChanged(vm => vm.Nochangeclient);
                // A saved record always locks the site. A new one locks it only when the user
                // lacks "updatesitevente".
                Nochangesite = !base.IsNew() || updatesitevente == false;
                this.RaisePropertyChanged(vm => vm.Nochangesite);
                if (base.IsNew()) {

                    TileEdit = "Nouveau Avoir Client";
                    LabelFacture = "";
                } else {
                    TileEdit = "Avoir Client N° " + Entity.cavoirnumero.ToString();
                    // The label names the cfacture referenced by cfactureid, or stays empty when
                    // none matches.
                    cfacture fac = mycontext.cfactures.Where(x => x.cfactureid == Entity.cfactureid).FirstOrDefault();
                    if (fac != null)
                        LabelFacture = "Avoir sur Facture N° " + fac.cfacturenumero.ToString();
                    else
                        LabelFacture = "";
                }
                this.RaisePropertyChanged(vm => vm.TileEdit);

                Showsite = mydbinit.showsitevente;
                // These setters write back to Entity and run their side effects. For a new entity,
                // assigning the client can set the employee and payment mode.
                Myclientid = Entity.clientid;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                Mymodeid = Entity.modepieceid;
                this.RaisePropertyChanged(vm => vm.Mymodeid);
                Mysiteid = Entity.siteid;
                this.RaisePropertyChanged(vm => vm.Mysiteid);

                Showmodestock = mydbinit.modestock > 0;
                this.RaisePropertyChanged(vm => vm.Showmodestock);
                Mymodestock = Entity.modestock;
                this.RaisePropertyChanged(vm => vm.Mymodestock);
                // A mode change seen after a reload re-taxes every stored line and forces the
                // detail tab to rebuild.
                if (ancienmodeid > 0) {
                    if (ancienmodeid != Mymodeid) {
                        recalculdet();
                        Loadeddetail = false;
                    }
                }
                // A client change only recalculates prices when multi-tariff is on.
                if (mydbinit.ismultitarif) {
                    if (ancienclientid > 0) {
                        if (ancienclientid != Myclientid) {
                            recalcultarif();
                            Loadeddetail = false;
                        }
                    }
                }
                // A site change moves all lines to the new site.
                if (anciensiteid > 0) {
                    if (anciensiteid != Mysiteid) {
                        recalculsite();
                        Loadeddetail = false;
                    }
                }
                // The detail tab is loaded before the snapshots, while Loadeddetail still reflects
                // any recalculation above.
                EditOrder(0);
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;

                Myetatid = Entity.etatfactureid;
                this.RaisePropertyChanged(vm => vm.Myetatid);
                // A null typefactureid becomes 0, and the setter ignores 0, so the entity is left
                // untouched.
                Mytypefactureid = (Entity.typefactureid != null ? (int)Entity.typefactureid : 0);
                Mydescription = Entity.description;
                this.RaisePropertyChanged(vm => vm.Mydescription);
                if (Entity.employeeid != null) {
                    Myemployeeid = Entity.employeeid;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                } else {
                    Myemployeeid = null;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);

                }
            } else {
                // This branch runs when Entity is null or has no primary key. It only sets the
                // title.
                TileEdit = "Nouveau Facture Client";
                this.RaisePropertyChanged(vm => vm.TileEdit);

            }
        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Re-taxes every stored line after a payment mode change, keeping ht, totalht and totalhtnet.
    /// Both istaxe and istva zero all taxes. istva alone keeps dc and fodec. istaxe alone keeps
    /// only TVA. Neither keeps all three. Rates come from each product's current values. It always
    /// ends with myrefresh, which takes the snapshots again.
    /// </summary>
    public void recalculdet() {
        try {
            if (ancienmodeid > 0) {
                if (ancienmodeid != Mymodeid) {
                    // The mode is read from Entity.modepieceid, which the Mymodeid setter has
                    // already updated.
                    modepiece modepiec = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (modepiec != null) {
                        if (modepiec.istaxe && modepiec.istva) {
                            using (departmentContext ctxe = new departmentContext()) {
                                try {
                                    ctxe.Database.BeginTransaction();
                                    // Without taxes, the TTC columns simply copy the HT columns.
                                    ctxe.Database.ExecuteSqlRaw("update detcavoirs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cavoirid={0}", Entity.cavoirid);
                                    ctxe.Database.CommitTransaction();
                                } catch (Exception ex) {
                                    ctxe.Database.RollbackTransaction();
                                }
                            }
                        } else if (modepiec.istva) {
                            decimal mytaxe1 , mytaxe2, myttc;
                            
                                using (departmentContext ctxe = new departmentContext()) {
                                    try {
                                        
                                        IQueryable<detcavoir> dets = ctxe.detcavoirs.Where(x => x.cavoirid == Entity.cavoirid);
                                        ctxe.Database.BeginTransaction();
                                        foreach(detcavoir dd in dets) {
                                            produit pr = ctxe.produits.AsNoTracking().Where(x=>x.produitid==dd.produitid).FirstOrDefault();
                                            mytaxe1 = pr.dcvente;
                                            mytaxe2 = pr.fodecvente;
                                            // fodec compounds on dc here. With totalhtnet 100, dc
                                            // 1 and fodec 1, vdc is 1, vfodec is 101 × 1% = 1.01
                                            // and totalttcnet is 102.01, with TVA forced to 0.
                                            decimal vdc = dd.totalhtnet * ( mytaxe1 / 100);
                                            decimal tfoodechtnet = dd.totalhtnet * (1 + (mytaxe1 / 100));
                                            decimal vfodec = tfoodechtnet * (  mytaxe2/ 100);
                                            tfoodechtnet = tfoodechtnet * (1 + (mytaxe2 / 100));
                                            decimal totalttc = dd.totalht + vdc + vfodec;
                                            myttc  =  dd.ht * (1 + (mytaxe1 / 100)) * (1 + (mytaxe2 / 100));
                                            ctxe.Database.ExecuteSqlRaw("update detcavoirs set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcavoirid={7}", mytaxe1, mytaxe2, vdc, vfodec, myttc, totalttc, tfoodechtnet, dd.detcavoirid);
                                        }
                                        ctxe.Database.CommitTransaction();
                                    } catch (Exception ex) {
                                        ctxe.Database.RollbackTransaction();
                                    }
                                }
                        } else if (modepiec.istaxe) {
                            // Only TVA is kept, on the net amount. With totalhtnet 100 and tva 19,
                            // vtva is 19 and totalttcnet 119, with taxe1 and taxe2 forced to 0.
                            decimal mytaxe1 , mytaxe2, myttc,tva, myht;
                            using (departmentContext ctxe = new departmentContext()) {
                                try {
                                    myht=0;
                                    mytaxe1 = 0;
                                    mytaxe2 = 0;
                                    
                                        IQueryable<detcavoir> dets = ctxe.detcavoirs.Where(x => x.cavoirid == Entity.cavoirid);
                                        ctxe.Database.BeginTransaction();
                                        foreach(detcavoir dd in dets) {
                                            produit pr = ctxe.produits.AsNoTracking().Where(x=>x.produitid == dd.produitid).FirstOrDefault();
                                            mytaxe1 =0;mytaxe2=0;
                                            myht = dd.totalhtnet;
                                            tva = pr.tvavente;
                                            decimal vtva = myht*( tva / 100);
                                            myht = myht*(1 + (tva / 100));
                                            myttc = dd.totalht + vtva;
                                            // The unit ttc column becomes ht plus TVA, for example
                                            // 10 × 1.19 = 11.9.
                                            decimal myhttva = dd.ht*(1 + (tva / 100));
                                            ctxe.Database.ExecuteSqlRaw("update detcavoirs set taxe1={0},taxe2={1},tva={2},vtaxe1=0,vtaxe2=0,vtva={3},ttc={4},totalttc={5},totalttcnet={6} where detcavoirid={7}", mytaxe1, mytaxe2, tva, vtva, myhttva, myttc, myht, dd.detcavoirid);
                                        }
                                        ctxe.Database.CommitTransaction();
                                } catch (Exception ex) {
                                    ctxe.Database.RollbackTransaction();
                                }
                            }
                        } else {
                            // All three taxes compound in turn. 100 becomes 101 after dc and
                            // 102.01 after fodec, vtva is 102.01 × 19% = 19.3819, and totalttcnet
                            // is 121.3919.
                            decimal mydc , myfodec , mytva , myttc, vttc, vdc , vfodec , tfoodechtnet , vtva;
                            using (departmentContext ctxe = new departmentContext()) {
                                try {
                                        IQueryable<detcavoir> dets = ctxe.detcavoirs.Where(x => x.cavoirid == Entity.cavoirid);
                                        ctxe.Database.BeginTransaction();
                                        foreach(detcavoir dd in dets) {
                                            produit pr = ctxe.produits.AsNoTracking().Where(x=>x.produitid == dd.produitid).FirstOrDefault();
                                            mydc = pr.dcvente;
                                            myfodec = pr.fodecvente;
                                            vdc = dd.totalhtnet * (mydc / 100);
                                            tfoodechtnet = dd.totalhtnet * (1 + (mydc / 100));
                                            vfodec = tfoodechtnet * (  myfodec/ 100);
                                            tfoodechtnet = tfoodechtnet* ( 1 + (myfodec / 100));
                                            mytva = pr.tvavente;
                                            vtva = tfoodechtnet *( mytva / 100);
                                            tfoodechtnet = tfoodechtnet* ( 1+ (mytva / 100));
                                            vttc = (dd.totalht + vdc +vfodec + vtva );
                                            // The unit ttc applies the same three factors to ht.
                                            // totalttc instead adds the taxes to the gross
                                            // totalht.
                                            myttc = dd.ht * (1 + (mydc / 100)) * (1 + (myfodec / 100)) * (1 + (mytva / 100));
                                            ctxe.Database.ExecuteSqlRaw("update detcavoirs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcavoirid={9}", mydc, myfodec, mytva, vdc, vfodec, vtva, myttc, vttc, tfoodechtnet, dd.detcavoirid);
                                        }
                                        ctxe.Database.CommitTransaction();
                                    } catch (Exception ex) {
                                    ctxe.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }
            }
            // Runs even when the mode did not change, and takes the snapshots again for the next
            // comparison.
            myrefresh();
        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Reprices the stored lines when the tariff level differs. oldtarif comes from the currently
    /// selected client's tarifid, defaulting to 1. newtarif is 2 only when the client in
    /// ancienclientid has tarifid 2. A level of oldtarif above 1 takes ht_vente2 and ttc_vente2;
    /// otherwise ht_vente and ttc_vente. Stored discounts and rates are kept.
    /// </summary>
    private void recalcultarif() {
        try {

            using (departmentContext ctxe = new departmentContext()) {
                try {
                    int oldtarif = 1, newtarif = 1;
                    if (Selectedclient.tarifid != null) {
                        oldtarif = Selectedclient.tarifid.Value;
                    }

                    client cla = ctxe.clients.Where(x => x.clientid == ancienclientid && x.tarifid == 2).FirstOrDefault();
                    if (cla != null) {
                        newtarif = 2;
                    }
                    // Equal levels return from inside the using block, which also skips the
                    // myrefresh at the end.
                    if (newtarif == oldtarif) {
                        return;
                    }

                    List<detcavoir> dets = ctxe.detcavoirs.Where(x => x.cavoirid == Entity.cavoirid).ToList();

                    decimal ht = 0, vdc = 0, vfodec = 0, vtva = 0, ttc = 0, totalttc = 0;
                    ctxe.Database.BeginTransaction();
                    foreach (detcavoir rr in dets) {
                        produit pr = ctxe.produits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                        if (oldtarif > 1) {
                            ht = pr.ht_vente2;
                            ttc = pr.ttc_vente2;
                        } else {
                            ht = pr.ht_vente;
                            ttc = pr.ttc_vente;
                        }
                        rr.totalht = (ht) * rr.qte;
                        // Only remise is applied here; remise2 is not part of this net.
                        rr.totalhtnet = ht * (rr.qte) * (1 - (rr.remise / 100));
                        decimal tfoodechtnet = rr.totalhtnet;
                        vdc = tfoodechtnet * (rr.taxe1 / 100);
                        vfodec = tfoodechtnet * (rr.taxe2/ 100);
                        // With ht 12, qte 2, remise 0, taxe1 1, taxe2 1 and tva 19, totalhtnet is
                        // 24, vdc and vfodec 0.24 each, vtva 24 × 1.02 × 0.19 = 4.6512 and
                        // totalttcnet 29.1312.
                        vtva = tfoodechtnet * (1 + ((rr.taxe1 + rr.taxe2) / 100)) * (rr.tva / 100);
                        totalttc = rr.totalht + vdc + vfodec + vtva;
                        rr.totalttcnet = (rr.totalhtnet) + vdc + vfodec + vtva;
                        rr.ht = ht;
                        // The unit ttc is rebuilt from the new ht and the stored rates, for
                        // example 12 × 1.02 × 1.19 = 14.5656.
                        ttc = rr.ht * (1 + ((rr.taxe1 + rr.taxe2) / 100)) * (1 + (rr.tva / 100));
                        rr.ttc = ttc;
                        ctxe.Database.ExecuteSqlRaw("update detcavoirs set ht={0},ttc={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6},totalhtnet={7},totalht={8} where detcavoirid={9}",
                                                   ht, ttc, vdc, vfodec, vtva, totalttc, rr.totalttcnet, rr.totalhtnet, rr.totalht, rr.detcavoirid);
                    }
                    ctxe.Database.CommitTransaction();
                } catch (Exception ex) {
                    ctxe.Database.RollbackTransaction();
                }
            }
            myrefresh();
        } catch (Exception ex) {
        }
    }
    /// <summary>
    /// Moves every line of this cavoir to Mysiteid in one statement, then reloads the header.
    /// </summary>
    public void recalculsite() {
        try {
            using (departmentContext ctxe = new departmentContext()) {
                try {
                    ctxe.Database.BeginTransaction();
                    ctxe.Database.ExecuteSqlRaw("update detcavoirs set siteid={0} where cavoirid={1}", Mysiteid, Entity.cavoirid);
                    ctxe.Database.CommitTransaction();
                } catch (Exception ex) {
                    ctxe.Database.RollbackTransaction();
                }
            }
            myrefresh();
        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }

    }

    /// <summary>
    /// Each change is copied to Entity.employeeid. A null value clears it.
    /// </summary>
    public int? Myemployeeid {
        get {
            return myemployeeid;
        }
        set {
            if (myemployeeid == value)
                return;
            myemployeeid = value;
            this.RaisePropertyChanged(x => x.Myemployeeid);
            Entity.employeeid = Myemployeeid;
        }
    }
    /// <summary>
    /// Setting Entity to null and back to the same instance makes the base raise its entity change
    /// handling again. RaisePropertiesChanged then refreshes every binding.
    /// </summary>
    void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        Galvalia.Model.cavoir newEntity = Entity;
        Entity = null;
        Entity = newEntity;
        this.RaisePropertiesChanged();
    }


    /// <summary>
    /// Copies the client, state and, if still unset, mode selections into Entity before saving. A
    /// new record gets the default site when Mysiteid is 0 or less, the current user and a number
    /// from cavoir.Getnumber for its year and type. An existing record with both totalqte and
    /// acompte positive is refused. The stamp duty is 0 for istimbre modes and the company's
    /// droittimbre otherwise.
    /// </summary>
    protected override bool SaveCore() {
        bool isnew = base.IsNew();
        try {
            if (Selectedclient != null) {
                Entity.clientid = Selectedclient.clientid;
            }
            if (Selectedetat != null) {
                Entity.etatfactureid = Selectedetat.etatfactureid;
            }
            if (Entity.modepieceid <= 0 && Selectedmode != null) {
                Entity.modepieceid = Selectedmode.modepieceid;
            }
            if (isnew) {
                if (Mysiteid <= 0)
                    Entity.siteid = mydbinit.mysite.siteid;
                Entity.userid = mydbinit.userid;
                // The number is taken before the base save and depends on cavoirdate and
                // Mytypefactureid already being set.
                Entity.cavoirnumero = cavoir.Getnumber(mycontext.cavoirs.AsNoTracking(), Entity.cavoirdate.Year, Mytypefactureid, 0);
            } else {
                // This is the same condition that EditOrder passes as "nochange" to the detail
                // view.
                if (Entity.totalqte > 0 && Entity.acompte > 0) {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return false;
                }

            }
            if (Selectedmode != null && Selectedmode.istimbre) {
                Entity.droittimbre = 0;
            } else {
                Entity.droittimbre = mydbinit.mysociete.droittimbre;
            }
            // Any exception shows its message and returns false, so the save is reported as
            // failed.
            return base.SaveCore();

        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Enables tab loading. For a saved record it builds the detail tab at once. The flag is set
    /// again after the try block, so it is on even when the first load fails.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void ViewLoaded() {
        try {

            if (!base.IsNew()) {
                Loadedcommande = true;
                EditOrder(0);
            }
        } catch (Exception ex) {
        }
        Loadedcommande = true;
    }
    /// <summary>
    /// One flag per tab. A flag set to true stops EditOrder from rebuilding that tab, so clearing
    /// it forces a reload.
    /// </summary>
    public bool Loadeddetail { get; set; }
    public bool Loadedbls { get; set; }
    public bool Loadedtickets { get; set; }
    public bool Loadedcommande { get; set; }
    bool Loadednote { get; set; }
    public bool Loadedpiece { get; set; }

    bool Loadedreglement { get; set; }


    /// <summary>
    /// Stores the frame the detail view is shown in, then tries to load the detail tab. An argument
    /// that is not a Frame leaves myfram null, and nothing is navigated.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void LoadFram(object obj) {
        try {
            if (obj != null) {
                myfram = obj as Frame;
                EditOrder(0);
            }

        } catch (Exception ex) {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Loads a tab the first time it is selected. parameter must be a boxed int: 0 is the lines, 3
    /// the attachments and 4 the notes. Nothing loads for a new or missing entity, or before
    /// ViewLoaded unless grid entry is on. Other tab numbers are ignored.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public virtual void EditOrder(object parameter) {
        try {
            // In grid-entry mode, the detail lines can load even before the view has signalled it
            // is loaded.
            if (!Loadedcommande && !mydbinit.saisiegridrow) {
                return;
            }
            if (parameter != null) {
                int mytab = (int)parameter;
                if (mytab == 0) {


                    if (Loadeddetail == false && this != null) {
                        if (this == null || Entity == null || base.IsNew()) {
                            return;
                        }
                        // Grid mode fills Listedets in place. Otherwise a detailventeViewModel is
                        // built with typeid 6 and the document's client, date and site, and this
                        // view model is set as its parent.
                        if (mydbinit.saisiegridrow) {
                            remplirgriddet();
                            Loadeddetail = true;
                        } else {
                            Dictionary<string, object> dy = new Dictionary<string, object>();
                            dy.Add("typeid", 6);
                            dy.Add("documentid", Entity.cavoirid);
                            dy.Add("clientid", Entity.clientid);
                            dy.Add("date", Entity.cavoirdate);
                            dy.Add("siteid", Entity.siteid);
                            dy.Add("nochange", Entity.totalqte > 0 && Entity.acompte > 0 ? true : false);
                            
                            // The entity's mode is passed. The cached Selectedmode is used only
                            // while it still matches modepieceid; otherwise the mode is read
                            // again.
                            modepiece mpp=Selectedmode;
                            if (mpp==null || mpp.modepieceid != Entity.modepieceid)
                                mpp =  mydbinit.mycontext.modepieces.Where (x=>x.modepieceid==Entity.modepieceid).FirstOrDefault();
                            
                            dy.Add("Mymode", mpp);
                            detailventeViewModel myvd = new detailventeViewModel();
                            myvd.setparams(dy);
                            myvd.SetParentViewModel(this);
                            Galvalia.Views.detailView myview = new detailView();
                            myview.DataContext = myvd;
                            // Loadeddetail is set only after a real navigation. A call made before
                            // LoadFram tries again later.
                            if (myfram != null) {
                                myfram.Navigate(myview);
                                Loadeddetail = true;
                            }
                        }
                    }
                }

                else if (mytab == 3) {
                    // Attachments and notes use typeid 4 and are navigated through named
                    // DevExpress navigation services.
                    if (Loadedpiece == false) {
                        if (this == null || Entity == null || base.IsNew()) {
                            return;
                        }
                        var service = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationpiece");
                        Dictionary<string, object> dy = new Dictionary<string, object>();
                        dy.Add("typeid", 4);
                        dy.Add("documentid", Entity.cavoirid);
                        dy.Add("clientid", Entity.clientid);
                        service.Navigate("piecejointeView", dy, this);
                        Loadedpiece = true;
                    }
                } else if (mytab == 4) {
                    if (Loadednote == false) {
                        if (this == null || Entity == null || base.IsNew()) {
                            return;
                        }
                        var service = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationnote");
                        Dictionary<string, object> dy = new Dictionary<string, object>();
                        dy.Add("typeid", 4);
                        dy.Add("documentid", Entity.cavoirid);
                        dy.Add("clientid", Entity.clientid);
                        service.Navigate("noteView", dy, this);
                        Loadednote = true;
                    }
                }
            }
        } catch (Exception ex) {
        }
    }
    [DevExpress.Mvvm.DataAnnotations.Command]
    public virtual void Transfert(object parameter) {

    }
    /// <summary>
    /// Writes Entity.modepieceid only. The stored lines are re-taxed later by recalculdet, when
    /// OnEntityChanged detects the change.
    /// </summary>
    public int Mymodeid {
        get {
            return mymodeid;
        }
        set {
            if (mymodeid == value)
                return;
            mymodeid = value;
            this.RaisePropertyChanged(x => x.Mymodeid);
            Entity.modepieceid = Mymodeid;
        }
    }
    /// <summary>
    /// Copies the id into Entity and loads that client's row to set Selectedclient, MySolde and
    /// MyEcheance. For a new record, the client's employee is used only when no employee is set
    /// yet. An id of 0 or less clears Selectedclient.
    /// </summary>
    public long Myclientid {
        get {
            return myclientid;
        }
        set {
            if (myclientid == value)
                return;
            myclientid = value;
            this.RaisePropertyChanged(x => x.Myclientid);
            Entity.clientid = Myclientid;
            try {

                if (Myclientid > 0) {
                    client cli = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                    if (cli != null) {
                        Selectedclient = cli;
                        MySolde = cli.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        MyEcheance = cli.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);
                        if (base.IsNew()) {

                            if (Myemployeeid == null) {
                                if (cli.employeeid != null) {
                                    Myemployeeid = cli.employeeid;
                                    this.RaisePropertyChanged(x => x.Myemployeeid);
                                }

                            }
                        }
                    }
                } else {
                    // Clearing Selectedclient here does not clear the employee or mode it may have
                    // set.
                    Selectedclient = null;
                }

            } catch (Exception ex) {
            }


        }
    }

    /// <summary>
    /// Receives rows from an asynchronous DevExpress lookup. Each non-null value is cast to the
    /// thread-safe proxy and its OriginalRow is unwrapped to a client. A value of any other type
    /// makes the cast throw, because the setter has no try block.
    /// </summary>
    public object Selectedclient2 {
        get { return selectedclient2; }
        set {
            if (selectedclient2 != value) {
                selectedclient2 = value;
            }
            this.RaisePropertyChanged(x => x.Selectedclient2);
            if (value != null) {
                var obj = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                if (obj.OriginalRow != null) {
                    Selectedclient = ((client)obj.OriginalRow);
                } else {
                    Selectedclient = null;
                }

            } else {
                // Because value is null here, this clears Selectedclient whenever one is set.
                if (Selectedclient != value) {
                    Selectedclient = null;
                }

            }

        }
    }
    /// <summary>
    /// For a new record, choosing a client copies its employeeid when present. It also switches the
    /// payment mode to the client's modepieceid when that is above 1, so a null or 1 leaves the
    /// mode as it is.
    /// </summary>
    public client Selectedclient {
        get {
            return selectedclient;
        }
        set {
            if (selectedclient == value)
                return;
            selectedclient = value;
            this.RaisePropertyChanged(x => x.Selectedclient);
            if (Selectedclient != null) {
                if (base.IsNew()) {
                    if (Selectedclient.employeeid != null) {
                        Myemployeeid = Selectedclient.employeeid;
                        this.RaisePropertyChanged(x => x.Myemployeeid);
                    }
                }

            }
            if (base.IsNew()) {
                if (Selectedclient != null) {
                    int? mp = Selectedclient.modepieceid;
                    if (mp != null && mp > 1) {
                        Mymodeid = (int)mp;
                        this.RaisePropertyChanged(x => x.Mymodeid);
                    }
                }

            }


        }
    }
    public modepiece Selectedmode {
        get {
            return selectedmode;
        }
        set {
            if (selectedmode == value)
                return;
            selectedmode = value;
            this.RaisePropertyChanged(x => x.Selectedmode);
        }
    }
    public etatfacture Selectedetat {
        get {
            return selectedetat;
        }
        set {
            if (selectedetat == value)
                return;
            selectedetat = value;
            this.RaisePropertyChanged(x => x.Selectedetat);
        }
    }

    /// <summary>
    /// Lookup lists are produced by the base GetLookUpEntitiesViewModel from the named repository.
    /// </summary>
    public IEntitiesViewModel<employee> Lookupemployees {
        get {
            return GetLookUpEntitiesViewModel((cavoirViewModel x) => x.Lookupemployees, x => x.employees);
        }
    }
    public employee Selectedemployee {
        get {
            return selectedemployee;
        }
        set {
            if (selectedemployee == value)
                return;
            selectedemployee = value;
            this.RaisePropertyChanged(x => x.Selectedemployee);
        }
    }

    public IEntitiesViewModel<modepiece> Lookupmode {
        get {
            return GetLookUpEntitiesViewModel((cavoirViewModel x) => x.Lookupmode, x => x.modepieces);
        }
    }
    public IEntitiesViewModel<etatfacture> Lookupetat {
        get {
            return GetLookUpEntitiesViewModel((cavoirViewModel x) => x.Lookupetat, x => x.etatfactures);
        }
    }
    /// <summary>
    /// Clients are projected through client.GetclientInfo(x, false) and ordered by nom.
    /// </summary>
    public IEntitiesViewModel<client> LookUpclients {
        get {
            return GetLookUpEntitiesViewModel((cavoirViewModel x) => x.LookUpclients, x => x.clients,
                             x =>
                             client.GetclientInfo(x, false).OrderBy(v => v.nom)
                          );
        }
    }

    /// <summary>
    /// Opens a new tab for a product, a client or another cavoir, with this view model set as the
    /// new one's parent. The tab key adds DateTime.Now.ToLongDateString(), which carries the date
    /// but not the time. Any other argument does nothing.
    /// </summary>
    public void CreateDocument(object arg) {
        try {
            string mytileview = "produitViewNew";
            ViewModelInitInfo parameters = new ViewModelInitInfo {
                UnitOfWorkPolicy = UnitOfWorkPolicy.CallingInstance,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false
            };
            switch (arg as string) {
                case "produit":
                    parameters = new ViewModelInitInfo {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.CallingInstance,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    mytileview = "produitViewNew" + DateTime.Now.ToLongDateString();
                    ProduitViewModel myproduitmodel = ProduitViewModel.Create(null, parameters, mytileview, null, 1, false);
                    myproduitmodel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = myproduitmodel }, "Nouveau Produit", mytileview));
                    break;

                case "client":
                    parameters = new ViewModelInitInfo {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.CallingInstance,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    mytileview = "clientViewNew" + DateTime.Now.ToLongDateString();
                    clientViewModel myclienttmodel = clientViewModel.Create(null, parameters, mytileview);
                    myclienttmodel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.clientView(0) { DataContext = myclienttmodel }, "Nouveau Client", mytileview));
                    break;
                case "cavoir":
                    // This view is closed through MyClose before the new cavoir tab opens.
                    MyClose();
                    parameters = new ViewModelInitInfo {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.CallingInstance,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    mytileview = "cavoirViewNew" + DateTime.Now.ToLongDateString();
                    cavoirViewModel mycavoirtmodel = cavoirViewModel.Create(null, parameters, mytileview);
                    mycavoirtmodel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.cavoirView() { DataContext = mycavoirtmodel }, "Nouveau Avoir Vente", mytileview));
                    break;
            }


        } catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);

        }
    }
    /// <summary>
    /// Prints the entity through mycalcul.PrintMycavoir. The argument "nv" sets its third flag to
    /// true; anything else, including null, passes false. The second flag is always false.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void MyPrint(object obj) {
        try {
            if (obj != null && obj.ToString() == "nv") {
                mycalcul.PrintMycavoir(Entity, false, true);
            } else {
                mycalcul.PrintMycavoir(Entity, false, false);
            }
        } catch (Exception ex) {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }
}
