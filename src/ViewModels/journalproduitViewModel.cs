/*
 * Backs a product movement journal screen. Filter state (date range, product, client, supplier,
 * sites, families, sub-families, two category lists and document types) comes either from a filter
 * dialog or from a host that pins a client. Consulter turns that state into the rows of
 * detjournalproduits, with a running balance and entry/exit totals. It reads the database function
 * getjournalproduit through EF Core's FromSql, can append stock transformation rows, and in
 * grouped mode folds rows per product and document kind. MyValider and MyReset start a
 * BackgroundWorker whose DoWork brackets a grid update and calls Valider, and so Consulter, on the
 * UI thread, while Affectcolumns lays out the grid from a stored master view configuration.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;


using Galvalia.Views;
using Microsoft.EntityFrameworkCore; 
using Syncfusion.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using System.Linq;
using System.Windows.Media;

using Syncfusion.Windows.Controls.Input;
using System.Threading;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Most state lives in virtual auto-properties. When an instance is built through Create, which
    /// uses plain new, those setters raise no change notification by themselves, which is why
    /// methods here raise names such as "datedebut" or "IsClientMode" after assigning them. Most
    /// public methods wrap their body in a catch, so failures usually end in a message box or are
    /// dropped rather than reaching the view.
    /// </summary>
    public class journalproduitViewModel : ViewModelBase
    {
        protected virtual ISplashScreenService SplashScreenService { get { return null; } }
        public virtual int Delay { get; set; }
        /// <summary>
        /// Set to true by ConfigureForClient. While it is true, Filtrer, ConfigMasterView and
        /// MyReset return at once and MyClose leaves the tab open. Consulter then uses ClientId and
        /// limits itself to sales documents.
        /// </summary>
        public virtual bool IsClientMode { get; set; }
        /// <summary>
        /// Consulter reads this instead of SelectedClient while IsClientMode is true.
        /// UpdateClientFilter also writes it outside client mode, where Consulter does not read it.
        /// </summary>
        public virtual long ClientId { get; set; }
        public virtual string CurrentClientName { get; set; }

        departmentContext _context;
        /// <summary>
        /// Creates the shared context lazily on first read. The lookup properties, Affectcolumns,
        /// calcul_recapjournal and the transformation queries in Consulter all go through it, while
        /// Consulter's getjournalproduit call opens its own short-lived context. Refresch swaps in
        /// a new instance, and MyClose disposes the current one without clearing the field.
        /// </summary>
        public departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }



        /// <summary>
        /// Resolved from the view's services on every read. When this returns null, DoWork skips
        /// all of its work, including the call to Valider.
        /// </summary>
        public IGridUpdateService GridUpdateService
        {
            get { return this.GetService<IGridUpdateService>(); }
        }

        /// <summary>
        /// Column definitions built by Affectcolumns from the master view details. The view learns
        /// of a new list through the explicit "Columns" notification raised at the end of
        /// Affectcolumns.
        /// </summary>
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Static, so the lock taken in DoWork makes workers of every instance of this view model
        /// run one after another, not just those of this instance.
        /// </summary>
        private static object SyncRoot = new object();

        private bool _ISBUSY = true;
        public virtual int Progress { get; set; }
        public virtual int MaxProgress { get; set; }

        /// <summary>
        /// Holds the choices ValeurID 0 ("Mvts") and 1 ("Stock"). Consulter sends true as the
        /// function's side flag for any selected choice other than ValeurID 0.
        /// </summary>
        public ObservableCollection<ChoixString> TypeAffichage { get { try { return _typeaffichage; } catch (Exception) { return null; } } set { _typeaffichage = value; RaisePropertyChanged("TypeAffichage"); } }
        /// <summary>
        /// Consulter treats a null selection or ValeurID 0 as standard per-line output, and any
        /// other choice as the grouped summary.
        /// </summary>
        public ObservableCollection<ChoixString> Modes { get { try { return _mode; } catch (Exception) { return null; } } set { _mode = value; RaisePropertyChanged("Modes"); } }
        /// <summary>
        /// The ValeurID values 0, 1 and 2 here drive both the document list built by the
        /// Selectedtypedocuments setter and the three type flags computed in Consulter.
        /// </summary>
        public ObservableCollection<ChoixString> Typedocument { get { try { return _typedocument; } catch (Exception) { return null; } } set { _typedocument = value; RaisePropertyChanged("Typedocument"); } }

        ObservableCollection<ChoixString> _typeaffichage;
        ObservableCollection<ChoixString> _mode;
        ObservableCollection<ChoixString> _typedocument;
        bool _isfirst = true;
        /// <summary>
        /// Cleared by loadgrid2. While it is still true, assignments to Myviewid (such as the one
        /// in the constructor) do not send the view refresh message.
        /// </summary>
        bool _is_first = true;

        private readonly System.ComponentModel.BackgroundWorker worker;
        private readonly System.Windows.Input.ICommand instigateWorkCommand;
        /// <summary>
        /// Sets the default period, the three choice lists and the initial master view id, then
        /// wires the worker. Any exception is swallowed, so a failure partway through leaves the
        /// later members at their defaults.
        /// </summary>
        public journalproduitViewModel()
        {
            try
            {
                Delay = 10;
                IsClientMode = false;
                datedebut = DateTime.Now.Date;
                // Example: whenever the view is opened, the range runs from that day 00:00 to
                // 23:59:00, because 23 hours and 59 minutes are added to midnight.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                TypeAffichage = new ObservableCollection<ChoixString>();
                TypeAffichage.Add(new ChoixString() { ValeurID = 0, libelle = "Mvts" });
                TypeAffichage.Add(new ChoixString() { ValeurID = 1, libelle = "Stock" });

                Modes = new ObservableCollection<ChoixString>();
                Modes.Add(new ChoixString() { ValeurID = 0, libelle = "Standard" });
                Modes.Add(new ChoixString() { ValeurID = 1, libelle = "Groupe" });
                RaisePropertyChanged("Modes");

                Typedocument = new ObservableCollection<ChoixString>();
                Typedocument.Add(new ChoixString() { ValeurID = 0, libelle = "Vente" });
                Typedocument.Add(new ChoixString() { ValeurID = 1, libelle = "Achat" });
                Typedocument.Add(new ChoixString() { ValeurID = 2, libelle = "Stock" });
                RaisePropertyChanged("Typedocument");

                // Consulter declares local variables with these same names and computes them from
                // Selectedtypedocuments, so these properties do not steer its query.
                ISVENTE = true;
                ISACHAT = true;
                ISSTOCK = true;
                remplir_griddet();

               
                // Lookupviews queries the database on each read. A view flagged isdefault wins;
                // otherwise the first standard view is used, and if neither exists Myviewid stays
                // 0. Because _is_first is still true here, these assignments send no refresh
                // message.
                var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (defaultview != null)
                    Myviewid = defaultview.masterviewid;
                else
                {
                   var viewstandard =  Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (viewstandard !=null)
                    { Myviewid = viewstandard.masterviewid;RaisePropertyChanged("Myviewid"); }
                }
                // The lambda reads the worker field when the command executes, not now, so
                // creating the command before the worker is assigned on the next line still works.
                instigateWorkCommand = new RelayCommand(o => worker.RunWorkerAsync(), null);
                worker = new System.ComponentModel.BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += DoWork;

                worker.ProgressChanged += ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Switches the view into client mode for an embedding host. It pins the client and period,
        /// limits the flags to sales, raises the changed names by hand and runs Consulter right
        /// away. A null date leaves that side of the period open: for example, dateFrom null with
        /// dateTo set gives every movement up to dateTo.
        /// </summary>
        public void ConfigureForClient(long clientId, string clientName, DateTime? dateFrom, DateTime? dateTo)
        {
            try
            {
                IsClientMode = true;
                ClientId = clientId;
                CurrentClientName = clientName;
                datedebut = dateFrom;
                datefin = dateTo;
                ISVENTE = true;
                ISACHAT = false;
                ISSTOCK = false;
                RaisePropertyChanged("IsClientMode");
                RaisePropertyChanged("ClientId");
                RaisePropertyChanged("CurrentClientName");
                RaisePropertyChanged("datedebut");
                RaisePropertyChanged("datefin");
                Consulter();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Changes the pinned client without touching IsClientMode. Unlike ConfigureForClient, a
        /// null date keeps the current bound, so UpdateClientFilter(id, name, null, null) reruns
        /// the query over the same period.
        /// </summary>
        public void UpdateClientFilter(long clientId, string clientName, DateTime? dateFrom, DateTime? dateTo)
        {
            try
            {
                ClientId = clientId;
                CurrentClientName = clientName;
                if (dateFrom.HasValue)
                    datedebut = dateFrom;
                if (dateTo.HasValue)
                    datefin = dateTo;

                // Reading LookUpclients rebuilds the client list from the database. The result is
                // null when no client has that id. SelectedClient feeds the "Client : " header
                // text in Consulter, while in client mode the query itself uses ClientId.
                SelectedClient = LookUpclients?.FirstOrDefault(c => c.clientid == clientId);

                RaisePropertyChanged("ClientId");
                RaisePropertyChanged("CurrentClientName");
                RaisePropertyChanged("datedebut");
                RaisePropertyChanged("datefin");
                Consulter();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds one row per product variant (produit2id) from produitctviews. It attaches summed
        /// sales, purchases, purchase returns and validated inventory gaps, then derives qtestock
        /// from them. It reads the same selection properties as Consulter, sets CurrentFiltre, and
        /// returns null when anything throws.
        /// </summary>
        public List<synthesevente> calcul_recapjournal()
        {

            
            try
            {
                List<int?> distcategory4id;
                List<int?> distcategoryid;
                List<int> distfamilleid;
                List<int> distsousfamilleid;
                List<int> distsiteid;
                bool issite;
                string myentete = null;
                bool isproduit;
                bool isfamille;
                bool isfournisseur;
                bool issaison;
                List<int> distsaisons;
                bool israyon;
                List<int> distrayons;
                bool issousfamille;
                long myproduitid;
                distsiteid = new List<int>();
                distfamilleid = new List<int>();
                distsousfamilleid = new List<int>();
                distcategoryid = new List<int?>();
                distcategory4id = new List<int?>();

                // distsaisons and distrayons start as empty lists and are filled below. The other
                // lists are set to null on the following lines, and the checks further down treat
                // null and empty alike as no filter.
                distsaisons = new List<int>();
                distrayons = new List<int>();
                List<int> myiddocs = new List<int>();
                distsiteid = null;
                myiddocs = null;
                distfamilleid = null;
                distsousfamilleid = null;
                distcategoryid = null;
                distcategory4id = null;
                issite = true;
                System.DateTime? vdatedeb;
                System.DateTime? vdatefin;

                // These keep the full date and time of the bounds. The sales, purchase, return and
                // inventory queries compare against them directly, so a line is included when its
                // date lies between these two exact values.
                vdatedeb = datedebut != null ? datedebut : null;
                vdatefin = datefin != null ? datefin : null;
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site t in Selectedsites)
                    {
                        distsiteid.Add(t.siteid);
                    }
                }
                // The header text grows as each filter is found. Example: product P plus families
                // A and B yields "Produit : P || Famille : AB || ", since family names are
                // appended with no separator.
                myentete = SelectedProduct != null ? "Produit : " + SelectedProduct.produitlibelle + " || " : null;
                
                isfamille = true;
                if (Selectedfamilles != null)
                {
                    distfamilleid = new List<int>();
                    myentete += "Famille : ";
                    foreach (famille t in Selectedfamilles)
                    {
                        distfamilleid.Add(t.familleid);
                        myentete += t.famillelibelle;
                    }
                    myentete += " || ";
                }
                 
              
                issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    myentete += "Sous Famille : ";
                    distsousfamilleid = new List<int>();
                    foreach (sousfamille t in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(t.sousfamilleid);
                        myentete += t.sousfamillelibelle;
                    }
                    myentete += " || ";
                }
               
                if (Selectedcategorys != null)
                {
                    distcategoryid = new List<int?>();
                    foreach (var t in Selectedcategorys)
                    {
                        distcategoryid.Add((t as Galvalia.Model.category).categoryid);
                    }
                }
                if (Selectedcategory4s != null)
                {
                    distcategory4id = new List<int?>();
                    foreach (var t in Selectedcategory4s)
                    {
                        distcategory4id.Add((t as Galvalia.Model.category4).category4id);
                    }
                }
                // Category4 selections feed distsaisons and category selections feed distrayons;
                // these two lists decide issaison and israyon below. The typed foreach throws on
                // an item of another type, which ends in the outer catch.
                issaison = true;
                if (Selectedcategory4s != null)
                {
                    foreach (category4 t in Selectedcategory4s)
                    {
                        distsaisons.Add(t.category4id);
                    }
                }
                israyon = true;
                if (Selectedcategorys != null)
                {
                    foreach (category t in Selectedcategorys)
                    {
                        distrayons.Add(t.categoryid);
                    }
                }
                
               
                if (Selecteddocuments != null)
                {
                    myiddocs = new List<int>();
                    foreach (var t in Selecteddocuments)
                    {
                        myiddocs.Add((t as Galvalia.Common.TypeDocs).docid);
                    }
                }
                myentete += SelectedClient != null ? "Client : " + SelectedClient.nom + " || " : null;
                myentete += SelectedFournisseur != null ? "Fournisseur : " + SelectedFournisseur.nom : null;

                
                
                CurrentFiltre = myentete;
                List<int> mycatids = new List<int>();
                var ddebut = datedebut == null ? datedebut : datedebut.Value.Date;
                var dfin = datefin == null ? datefin : datefin.Value.Date;
                var mheure = heuredebut == null ? null : (TimeSpan?)heuredebut.Value.TimeOfDay;
                var mheure1 = heurefin == null ? null : (TimeSpan?)heurefin.Value.TimeOfDay;
                isproduit = false;
                if (SelectedProduct != null)
                    isproduit = true;
                isfournisseur = false;
                if (SelectedFournisseur != null)
                    isfournisseur = true;
                // Zero stands for no product; the product view filter below tests myproduitid > 0.
                myproduitid = isproduit ? SelectedProduct.produitid : 0;
                var vprodid = isproduit == false ? null : (long?)SelectedProduct.produitid;
                var fclientid = SelectedClient == null ? null : (long?)SelectedClient.clientid;
                var ffournisseurid = isfournisseur == false ? null : (long?)SelectedFournisseur.fournisseurid;

                // A dimension's filter is switched off when its list is null, empty, or as long as
                // the whole table. Example: with 12 families in the database, selecting all 12
                // gives isfamille false and no family condition. Each comparison reads a lookup
                // property that reloads that table through mycontext.
                if (distfamilleid == null || distfamilleid.Count == 0 || distfamilleid.Count == this.familles.Count)
                    isfamille = false;
                if (distsousfamilleid == null || distsousfamilleid.Count == 0 || distsousfamilleid.Count == this.sousfamilles.Count)
                    issousfamille = false;
                
                if (distsaisons == null || distsaisons.Count == 0 || distsaisons.Count == this.category4s.Count)
                    issaison = false;
                if (distrayons == null || distrayons.Count == 0 || distrayons.Count == this.categorys.Count)
                    israyon = false;
                if (distsiteid == null || distsiteid.Count == 0 || distsiteid.Count == this.sites.Count)
                    issite = false;

                
                // EF Core translates the Where, and each condition collapses to true when its flag
                // is off. Sorting by produitcode then ordree happens in memory after the first
                // ToList. This list decides which variants appear, because the movement totals
                // below are attached to it by left joins.
                List<Galvalia.Model.produitctview> produitlist = mycontext.produitctviews.AsNoTracking().
                Where(x => true && (myproduitid > 0 ? x.produitid == myproduitid : true) && (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true) && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                && (isfamille ? distfamilleid.Contains(x.familleid) : true) && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)).ToList().OrderBy(x => x.produitcode).ThenBy(x => x.ordree).ToList();


                // Loads sales lines of typeproduitid 1 within the exact date bounds and the active
                // filters, then groups them in memory so each produit2id carries one summed qte.
                // The product filter is not applied here; lines for other products simply find no
                // partner in produitlist.
                var det = mycontext.statdetcticketviews.AsNoTracking().Where(x => true && x.typeproduitid == 1 && (datedebut != null ? x.datedocument >= vdatedeb : true) && (datefin != null ? x.datedocument <= vdatefin : true) &&
                (issite   ? distsiteid.Contains(x.siteid) : true) &&
                (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                  (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true) && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                    && (isfamille ? distfamilleid.Contains(x.familleid) : true) && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true))
                .ToList()
                .GroupBy(x => x.produit2id)
                .Select(l => new synthesevente
                {
                    produit2id = l.Key,
                    qte = l.Sum(j => j.qte)
                });


                // Same shape as the sales query, summing purchase lines into qteachat.
                var detf = mycontext.statdetfblviews.AsNoTracking().Where(x => true && x.typeproduitid == 1 && (datedebut != null ? x.datedocument >= vdatedeb : true) && (datefin != null ? x.datedocument <= vdatefin : true) &&
                (issite  ? distsiteid.Contains(x.siteid) : true) &&
                 (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                 (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true) && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                    && (isfamille ? distfamilleid.Contains(x.familleid) : true) && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true))
                .ToList()
                .GroupBy(x => x.produit2id)
                .Select(l => new synthesevente
                {
                    produit2id = l.Key,
                    qteachat = l.Sum(j => j.qte)
                });
                // Same shape again, summing purchase return lines into qteretachat.
                var detret = mycontext.statdetfbrviews.AsNoTracking().Where(x => true && x.typeproduitid == 1 && (datedebut != null ? x.datedocument >= vdatedeb : true) && (datefin != null ? x.datedocument <= vdatefin : true) &&
                (issite  ? distsiteid.Contains(x.siteid) : true) &&
                (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                 (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true) && (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)
                    && (isfamille ? distfamilleid.Contains(x.familleid) : true) && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) :true) ).ToList()
                .GroupBy(x => x.produit2id)
                .Select(l => new synthesevente
                {
                    produit2id = l.Key,
                    qteretachat = l.Sum(j => j.qte)
                });
                // Inventory lines count only when validee is set; they are bounded by
                // dateaffectaion and ignore the site, supplier and category filters. ecart is
                // summed per variant. Casting the group key to long throws if a line has a null
                // produit2id, and the outer catch then makes the method return null.
                var detinv = mycontext.detinventaires.AsNoTracking().Where(x => true && x.validee && (datedebut != null ? x.dateaffectaion >= vdatedeb : true) && (datefin != null ? x.dateaffectaion <= vdatefin : true)).ToList().
                    GroupBy(x => x.produit2id).Select(l => new synthesevente
                    {
                        produit2id = (long)l.Key,
                        qteinv = l.Sum(j => j.ecart)
                    });

                // Four GroupJoin plus SelectMany(DefaultIfEmpty) pairs act as left outer joins, so
                // each product row stays even without movements and every missing side gives 0.
                // The aggregates hold one row per produit2id, so the joins do not multiply rows.
                // Each join wraps the previous result once more, which is why the a.a.a chains
                // grow. tailleid.Value and couleurid.Value throw when a product row lacks a size
                // or colour.
                var getrecap = produitlist
                .GroupJoin(det, l1 => l1.produit2id, l2 => l2.produit2id, (l1, det2) => new { l1, det2 })
                .SelectMany(a => a.det2.DefaultIfEmpty(), (a, detk) => new { a, detk })
                .GroupJoin(detf, a => a.a.l1.produit2id, l3 => l3.produit2id, (a, det3) => new { a, det3 })
                .SelectMany(a => a.det3.DefaultIfEmpty(), (a, detf) => new { a, detf })
                .GroupJoin(detret, a => a.a.a.a.l1.produit2id, l4 => l4.produit2id, (a, det4) => new { a, det4 })
                .SelectMany(a => a.det4.DefaultIfEmpty(), (a, detret) => new { a, detret })
                .GroupJoin(detinv, a => a.a.a.a.a.a.l1.produit2id, l5 => l5.produit2id, (a, det5) => new { a, det5 })
                .SelectMany(a => a.det5.DefaultIfEmpty(), (a, detinv) =>
                new synthesevente
                {
                    produit2id = a.a.a.a.a.a.a.l1.produit2id,
                    tailleid = a.a.a.a.a.a.a.l1.tailleid.Value,
                    couleurid = a.a.a.a.a.a.a.l1.couleurid.Value,
                    couleurlibelle = a.a.a.a.a.a.a.l1.couleurlibelle,
                    taillelibelle = a.a.a.a.a.a.a.l1.taillelibelle,
                    produitid = a.a.a.a.a.a.a.l1.produitid,
                    produitlibelle = a.a.a.a.a.a.a.l1.produitlibelle,
                    code = a.a.a.a.a.a.a.l1.produitcode,
                    barcode2 = a.a.a.a.a.a.a.l1.barcode2,
                    reference = a.a.a.a.a.a.a.l1.reference,
                    prixttc = a.a.a.a.a.a.a.l1.ttc_vente,
                    qte = a.a.a.a.a.a.detk == null ? 0 : a.a.a.a.a.a.detk.qte,
                    qteachat = a.a.a.a.detf == null ? 0 : a.a.a.a.detf.qteachat,
                    qteretachat = a.a.detret == null ? 0 : a.a.detret.qteretachat,
                    qteinv = detinv == null ? 0 : detinv.qteinv


                })

                .ToList()
                .Select(l1 => new synthesevente
                {
                    produit2id = l1.produit2id,
                    tailleid = l1.tailleid,
                    couleurid = l1.couleurid,
                    couleurlibelle = l1.couleurlibelle,
                    taillelibelle = l1.taillelibelle,
                    produitid = l1.produitid,
                    produitlibelle = l1.produitlibelle,
                    code = l1.code,
                    barcode2 = l1.barcode2,
                    reference = l1.reference,
                    qte = l1.qte,
                    qteachat = l1.qteachat,
                    qteretachat = l1.qteretachat,
                    qteinv = l1.qteinv,
                    qtestock = l1.qteachat - l1.qteretachat - l1.qte - l1.qteexcep + l1.qteinv,

                    prixttc = l1.prixttc

                }
                ).ToList();

                return getrecap;
            }
            catch (Exception)
            {

            }



            return null;
        }

        public ChoixString Selectedtypeaffichage
        {
            get
            {
                return selectedtypeaffichage;
            }
            set
            {
                selectedtypeaffichage = value;
                RaisePropertyChanged(() => Selectedtypeaffichage);
            }
        }
        public ChoixString SelectedMode
        {
            get
            {
                return selectedMode;
            }
            set
            {
                selectedMode = value;
                RaisePropertyChanged(() => SelectedMode);
            }
        }
        List<TypeDocs> _typeDocs;
        public List<TypeDocs> TypeDocs
        {
            get
            {
                try
                {
                    return _typeDocs;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _typeDocs = value;
                RaisePropertyChanged("TypeDocs");
            }
        }


  

        ChoixString selectedtypeaffichage;
        ChoixString selectedMode;
        ObservableCollection<ChoixString> selectedtypedocuments;
        /// <summary>
        /// Setting this rebuilds the list of document types offered for picking and clears the
        /// documents already picked.
        /// </summary>
        public ObservableCollection<ChoixString> Selectedtypedocuments
        {
            get
            {
                return selectedtypedocuments;
            }
            set
            {
                selectedtypedocuments = value;
                // Set to an empty list rather than null: Consulter then builds an empty id list,
                // so alldocs becomes true and no document filter applies.
                Selecteddocuments = new List<object>();
                // Starting from an empty list lets the purchase and stock blocks add their entries
                // even when sales are not selected.
                _typeDocs = new List<TypeDocs>();
                try
                {
                    // A null selection counts as every type. Example: choosing Achat and Stock
                    // yields the 11 entries with ids 7 to 17, while null yields all 18, ids 0 to
                    // 17. These docid values are what Consulter sends as myiddocs.
                    if (value == null || value.Where(x => x.ValeurID == 0).Any())
                    {
                        _typeDocs = new List<TypeDocs>() {
                    new TypeDocs(0, Typedocuments2.Devis, "Devis"),
                   new TypeDocs(1,Typedocuments2.CommandeVente, "Commande Vente"),
                   new TypeDocs(2,Typedocuments2.Livraison, "Livraison"),
                   new TypeDocs(3,Typedocuments2.FactureVente, "Facture Vente"),
                   new TypeDocs(4,Typedocuments2.Ticket, "Ticket"),
                   new TypeDocs(5,Typedocuments2.RetourVente, "Retour Vente"),
                   new TypeDocs(6,Typedocuments2.AvoirVente, "Avoir Vente")};
                    }
                    if (value == null || value.Where(x => x.ValeurID == 1).Any())
                    {
                        _typeDocs.AddRange(new List<TypeDocs>() { new TypeDocs(7, Typedocuments2.DemandePrix, "Demande de Prix"),
                   new TypeDocs(8,Typedocuments2.CommandeAchat, "Commande Achat"),
                   new TypeDocs(9,Typedocuments2.Reception, "Reception"),
                   new TypeDocs(10,Typedocuments2.FactureAchat, "Facture Achat"),
                   new TypeDocs(11,Typedocuments2.RetourAchat, "Retour Achat"),
                   new TypeDocs(12,Typedocuments2.AvoirAchat, "Avoir Achat")});


                    }
                    if (value == null || value.Where(x => x.ValeurID == 2).Any())
                    {
                        _typeDocs.Add(new TypeDocs(13, Typedocuments2.Sortie, "Sortie"));
                        _typeDocs.Add(new TypeDocs(14, Typedocuments2.Entree, "Entree"));
                        _typeDocs.Add(new TypeDocs(15, Typedocuments2.Transfert, "Transfert"));
                        _typeDocs.Add(new TypeDocs(16, Typedocuments2.Inventaire, "Inventaire"));
                        _typeDocs.Add(new TypeDocs(17, Typedocuments2.Production, "Production"));
                    }
                }
                catch (Exception)
                {
                }

                RaisePropertyChanged(() => TypeDocs);
                RaisePropertyChanged(() => Selectedtypedocuments);
            }
        }

        /// <summary>
        /// Together with _is_first, decides whether assigning Myviewid broadcasts the refresh
        /// message.
        /// </summary>
        private bool refrechcolumns = true;

        public bool ISOPEN { get { return _isopen; } set { _isopen = value; RaisePropertyChanged(() => ISOPEN); } }
        public virtual bool isregroupe { get; set; }
        public virtual bool Journalstock { get; set; }
        public virtual bool ISVENTE { get; set; }
        public virtual bool ISACHAT
        { get; set; }
        public virtual bool ISSTOCK { get; set; }

        private List<object> selecteddocuments;
        public List<object> Selecteddocuments { get { return selecteddocuments; } set { selecteddocuments = value; RaisePropertyChanged(() => selecteddocuments); } }

        /// <summary>
        /// Filled by Consulter and calcul_recapjournal. As a plain auto-property it raises nothing
        /// when set, so Consulter raises "CurrentFiltre" itself at the end.
        /// </summary>
        public string CurrentFiltre { get; set; }

        int _currentProgress;
        [Command]
        public void Filtrer()
        {
            try
            {
                if (IsClientMode)
                    return;
                var prodid = Myproduitid;
                var clientid = Myclientid;
                var f = new journalproduitfilter1(LookUpproduits, LookUpclients, LookUpfournisseurs, familles, sousfamilles, SelectedProduct, SelectedClient, SelectedFournisseur, selectedfamilles, selectedsousfamilles, categorys, category4s, selectedcategorys,  selectedcategory4s);
                var b = f.ShowDialog();
                if (b != null && b.Value)
                {
                    SelectedProduct = (produit)f.lookproduct.SelectedItem;
                    SelectedClient = (client)f.lookclient.SelectedItem;
                    SelectedFournisseur = (fournisseur)f.lookfournisseur.SelectedItem;
                   
                    Selectedfamilles = f.Lookfamille.SelectedItems;
                    Selectedsousfamilles = f.Looksousfamille.SelectedItems;
                    // An empty selection is turned into null here because the Selectedcategorys
                    // setter ignores an empty collection and would keep the previous selection;
                    // null is what clears it. The family, sub-family and category4 setters already
                    // turn an empty value into null.
                    Selectedcategorys = f.Lookrayon.SelectedItems == null ||  f.Lookrayon.SelectedItems.Count == 0 ? null :  f.Lookrayon.SelectedItems;
                    Selectedcategory4s = f.Looksaison.SelectedItems == null ||  f.Looksaison.SelectedItems.Count == 0? null :  f.Looksaison.SelectedItems;

                    CurrentFiltre = "";
                    Consulter();

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return;
        }

        

        public System.Windows.Input.ICommand InstigateWorkCommand
        {
            get { return instigateWorkCommand; }
        }
        /// <summary>
        /// Raised through the synchronisation context captured by RunWorkerAsync, which is the UI
        /// thread when the worker is started from a command. It hides the progress, resets
        /// CurrentProgress to 0 and re-raises ISBUSY, which now reads true because the worker is no
        /// longer busy.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
                CurrentProgress = 0;
                RaisePropertyChanged("CurrentProgress");
                _ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
                RaisePropertyChanged();
            }
            catch (Exception ex)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

 
        /// <summary>
        /// Reads true when the worker is idle or absent and false while it runs. The setter stores
        /// _ISBUSY, which this getter does not read; its effect is the change notification, which
        /// makes bindings re-read the worker state.
        /// </summary>
        public bool ISBUSY { get { return worker == null || !worker.IsBusy; } set { if (_ISBUSY == value) return; _ISBUSY = value; RaisePropertyChanged("ISBUSY"); } }

        /// <summary>
        /// Raises only on an actual change. DoWork writes the backing field and raises the name
        /// directly instead.
        /// </summary>
        public int CurrentProgress { get { return _currentProgress; } private set { if (_currentProgress != value) { _currentProgress = value; RaisePropertyChanged("CurrentProgress"); } } }

        bool _ProgressVisibility;
        public bool ProgressVisibility { get { return _ProgressVisibility; } private set { if (_ProgressVisibility != value) { _ProgressVisibility = value; RaisePropertyChanged("ProgressVisibility"); } } }

        bool _isopen;
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on a worker thread under the static SyncRoot lock. When a grid update service
        /// exists, it opens a grid update, advances the progress from 0 to 99 with 2 ms pauses (at
        /// least about 200 ms in all) and closes the update after the loop. Without the service,
        /// nothing is queried. An exception leaves the grid update open and only re-raises ISBUSY.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                lock (SyncRoot)
                {
                    ISBUSY = false;
                    RaisePropertyChanged("ISBUSY");
                    if (this.GridUpdateService != null)
                    {
                        this.GridUpdateService.BeginUpdate();
                        _ProgressVisibility = true;
                        RaisePropertyChanged("ProgressVisibility");
                        for (int i = 0; i < 100; i++)
                        {
                            Thread.Sleep(2);
                            _currentProgress = i;
                            RaisePropertyChanged("CurrentProgress");
                            if (i == 30)
                                Application.Current.Dispatcher.Invoke(new Action(Valider));
                        }
                        this.GridUpdateService.EndUpdate();
                    }
                }
            }
            catch (Exception)
            {
                ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        /// <summary>
        /// Opens a tab that edits the master view configuration of "journalproduitView", with this
        /// view model as the editor's parent. Blocked in client mode.
        /// </summary>
        [Command]
        public void ConfigMasterView(string classename)
        {

            try
            {
                if (IsClientMode)
                    return;
                string mypagename = "EditMasterjournalproduitView";
                var detailContext = detailMasterViewModel.Create(null, "journalproduitView", mypagename);
                detailContext.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.EditMasterView() { DataContext = detailContext }, "MasterViewjournalproduit", mypagename));
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return;
        }

        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                var value = _isfirst;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {


                }
            }
            catch (Exception ex)
            {

                throw;
            }
        }

        ObservableCollection<object> selectedfamilles;
        ObservableCollection<object> selectedsousfamilles;
        ObservableCollection<object> selectedcategorys;
        ObservableCollection<object> selectedcategory4s;

        /// <summary>
        /// A null or empty value (as counted by mycalcul.Count) is stored as null. Readers
        /// therefore see either null or a non-empty selection, which Consulter and
        /// calcul_recapjournal treat as no filter and as a filter respectively.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get
            {
                return selectedfamilles;
            }
            set
            {
                if (value == null || mycalcul.Count(value) == 0)
                {
                    selectedfamilles = null;
                    RaisePropertyChanged(() => Selectedfamilles);
                    return;
                }
                if (mycalcul.Count(value) != 0)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged(() => Selectedfamilles);
                }
            }
        }
        /// <summary>
        /// Same rule as Selectedfamilles: an empty value becomes null.
        /// </summary>
        public ObservableCollection<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamilles;
            }
            set
            {
                if (value == null || mycalcul.Count(value) == 0)
                {
                    selectedsousfamilles = null;
                    RaisePropertyChanged(() => Selectedsousfamilles);
                    return;
                }
                if (mycalcul.Count(value) != 0)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged(() => Selectedsousfamilles);
                }
            }
        }
        /// <summary>
        /// Unlike the family setters, only null clears this selection. An empty collection is
        /// ignored, and the previous value stays without any notification.
        /// </summary>
        public ObservableCollection<object> Selectedcategorys
        {
            get
            {
                return selectedcategorys;
            }
            set
            {
                if (value == null)
                {
                    selectedcategorys = value;
                    RaisePropertyChanged(() => Selectedcategorys);
                    return;
                }
                if (mycalcul.Count(value) != 0)
                {
                    selectedcategorys = value;
                    RaisePropertyChanged(() => Selectedcategorys);
                }
            }
        }
        /// <summary>
        /// Same rule as Selectedfamilles: an empty value becomes null.
        /// </summary>
        public ObservableCollection<object> Selectedcategory4s
        {
            get
            {
                return selectedcategory4s;
            }
            set
            {
                if (value == null || mycalcul.Count(value) == 0)
                {
                    selectedcategory4s = null;
                    RaisePropertyChanged(() => Selectedcategory4s);
                    return;
                }
                if (mycalcul.Count(value) != 0)
                {
                    selectedcategory4s = value;
                    RaisePropertyChanged(() => Selectedcategory4s);
                }
            }
        }

        ObservableCollection<sousfamille> _sousfamilles;
        produit _SelectedProduct;
        ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        client _SelectedClient;
        ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        fournisseur _SelectedFournisseur;
        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        /// <summary>
        /// Each of these setters returns early when the value equals the current one, so selecting
        /// the same object again raises no notification.
        /// </summary>
        public produit SelectedProduct { get { return _SelectedProduct; } set { if (_SelectedProduct == value) return; _SelectedProduct = value; this.RaisePropertyChanged(x => x.SelectedProduct); } }
        public client SelectedClient { get { return _SelectedClient; } set { if (_SelectedClient == value) return; _SelectedClient = value; this.RaisePropertyChanged(x => x.SelectedClient); } }
        public fournisseur SelectedFournisseur { get { return _SelectedFournisseur; } set { if (_SelectedFournisseur == value) return; _SelectedFournisseur = value; this.RaisePropertyChanged(x => x.SelectedFournisseur); } }

       
        List<object> selectedsites;

        /// <summary>
        /// Consulter and calcul_recapjournal cast every item to site, so the list must hold site
        /// entities.
        /// </summary>
        public List<object> Selectedsites
        {
            get
            {
                return selectedsites;
            }
            set
            {

                // An empty or null value is ignored and the previous sites stay selected. MyReset
                // clears the field directly instead.
                if (mycalcul.Count(value) != 0)
                {
                    selectedsites = value;
                    RaisePropertyChanged(() => Selectedsites);
                }
            }
        }   
         


        /// <summary>
        /// Nullable bounds: null leaves that side of the period open in the queries here. Consulter
        /// sends them with their time of day, so the default end of 23:59 includes documents up to
        /// that minute.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }

        public virtual long? Myproduitid { get; set; }
        public virtual long? Myclientid { get; set; }
        public virtual long? Myfournisseurid { get; set; }

        /// <summary>
        /// Captured from the view by loadtask and loadgrid2 on their first non-null call. MyPrint
        /// reads the rows visible in mygrid.
        /// </summary>
        Syncfusion.Windows.Tools.Controls.TaskBar mytask;
        DevExpress.Xpf.Grid.GridControl mygrid;

        ObservableCollection<site> _sites;
        ObservableCollection<category> _categorys;
        ObservableCollection<category4> _category4s;
        ObservableCollection<famille> _familles;

        [Command]
        
        public void loadtask(object obj)
        {
            try
            {
                if(obj != null && mytask == null)
                {
                    
                    mytask = (Syncfusion.Windows.Tools.Controls.TaskBar)obj;
                }
             

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }


        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (DevExpress.Xpf.Grid.GridControl)obj;
                    Affectcolumns(mygrid, Myviewid, "journalproduitView");
                }
                _is_first = false;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies a stored master view to a grid: search panel, filter row and summary visibility,
        /// the visible columns in ordree order, summaries and sorting. Nothing changes when no
        /// master view is found. Any exception, such as a grid view that is not a TableView, is
        /// dropped silently.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try
            {
                masterview getmasterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (getmasterview != null)
                {
                    griddata.View.ShowSearchPanelMode = getmasterview.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // filtermulticolumnposition 0 gives Center, 1 gives Stretch, 2 gives Right,
                    // and any other value gives Left.
                    griddata.View.SearchPanelHorizontalAlignment = getmasterview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : getmasterview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : getmasterview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    ((DevExpress.Xpf.Grid.TableView)griddata.View).ShowAutoFilterRow = !getmasterview.hidefilterrow;
                    ((DevExpress.Xpf.Grid.TableView)griddata.View).ShowTotalSummary = getmasterview.showsummary;
                    bool mycriteria = getmasterview.showcriteria;
                    List<masterviewdet> getmasterviewdets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> mycolumns = new List<Column>();
                    List<Column> mycolumnsall = new List<Column>();
                  // vispri is true when the user lacks the "showinfoachat" right, and vispromo
                  // when the user lacks "showinfovente".
                  bool vispri =   ! mydbinit.verifdroitbyname("showinfoachat");
                    bool vispromo = ! mydbinit.verifdroitbyname("showinfovente");
                    foreach (var col in getmasterviewdets)
                    {
                        if (col.libelle == "password")
                        {
                            continue;
                        }
                        // coltype holds a .NET type name. These four names map to typed columns;
                        // anything else becomes a string column.
                        if (col.coltype == "System.Int64")
                        {
                            mycolumns.Add(new Column(col.libelle, col.caption, FieldTypes.Int, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, col.istotal, mycriteria));
                        }
                        else if (col.coltype == "System.Decimal")
                        {
                            // With both rights, every decimal column is kept. If either right is
                            // missing, only decimal columns whose libelle contains "qte" remain.
                            // Example: lacking "showinfoachat", a "totalht" column is dropped and
                            // "qte2" is kept. Decimals without a display format get "{0:### ###
                            // ##0.000}".
                            if (((vispri || vispromo) && col.libelle.Contains("qte")) || (!vispri && !vispromo))
                                mycolumns.Add(new Column(col.libelle, col.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "{0:### ### ##0.000}", col.largeur, col.minlargeur, col.maxlargeur, col.istotal, mycriteria));
                        }
                        else if (col.coltype == "System.Boolean")
                        {
                            // Boolean columns are never totalled and never show criteria, whatever
                            // the configuration says.
                            mycolumns.Add(new Column(col.libelle, col.caption, FieldTypes.Bool, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, false, false));
                        }
                        else if (col.coltype == "System.DateTime")
                        {
                            // Dates without a display format are shown as "dd/MM/yyyy" and are
                            // never totalled.
                            mycolumns.Add(new Column(col.libelle, col.caption, FieldTypes.Date, !string.IsNullOrEmpty(col.displayformat) ? col.displayformat : "dd/MM/yyyy", col.largeur, col.minlargeur, col.maxlargeur, false, mycriteria));
                        }
                        else
                        {
                            mycolumns.Add(new Column(col.libelle, col.caption, FieldTypes.String, col.displayformat, col.largeur, col.minlargeur, col.maxlargeur, col.istotal, mycriteria));

                        }

                    }
                    Columns = mycolumns;

                    // A Count summary goes on the first non-total column, and a Sum summary on
                    // each total column, formatted with that column's Mask. Items are appended to
                    // TotalSummary without clearing it first.
                    if (getmasterview.showsummary)
                    {
                        
                        var firstitem = mycolumns.Where(x => x.Istotal == false).FirstOrDefault();
                        if (firstitem != null)
                        {
                            DevExpress.Xpf.Grid.GridSummaryItem mysumm = new DevExpress.Xpf.Grid.GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = firstitem.FieldName, DisplayFormat = @"{0}" };
                            griddata.TotalSummary.Add(mysumm);
                           
                        }                     
                        foreach (var col in mycolumns.Where(x => x.Istotal))
                        {
                            DevExpress.Xpf.Grid.GridSummaryItem mysumm = new DevExpress.Xpf.Grid.GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = col.FieldName, DisplayFormat = col.Mask };
                            griddata.TotalSummary.Add(mysumm);
                        }

                    }

                    // Existing sorts are cleared, then each masterviewtrie entry is added in
                    // ordree order. tritype "Ascending" sorts ascending, and any other value sorts
                    // descending.
                    if (getmasterview.allowSorting)
                    {
                        var sorting = getmasterview.masterviewtrie;

                        if (sorting != null)
                        {
                            griddata.ClearSorting();
                            foreach (var item in sorting.OrderBy(x => x.ordree))
                            {
                                DevExpress.Xpf.Grid.GridSortInfo mysort = new DevExpress.Xpf.Grid.GridSortInfo(item.libelle, item.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(mysort);
                            }
                        }
                    }

                    if (griddata.Columns.Count > 0)
                    {
                        // Pins whatever column is first in the grid at this moment to the left
                        // edge.
                        griddata.Columns[0].Fixed = FixedStyle.Left;
                    }
                    RaisePropertyChanged("Columns");
                }
            }
            catch (Exception ex)
            {

            }
            return;
        }

        [Command]
        public void MyPrint(object obj)
        {
            try {
                try
                {
                    if (! mydbinit.verifdroitbyname("printjournalproduit"))
                        return;
                }

                catch (Exception eex)
                {

                    
                }
                

                string entete = "";
                MyMasterObjectSource ds = new MyMasterObjectSource();
                // VisibleItems is read as ObservableCollection<object>. If it is of another type,
                // the as cast gives null, Select throws, and the outer catch drops the print
                // silently. Each row is cast to journalproduit.
                ObservableCollection<journalproduit> mylist = new ObservableCollection<journalproduit>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as journalproduit).ToList());
                // Example header with only datedebut set: "Periode DU : " plus the short date,
                // followed by " AU : " and the dotted placeholder.
                if (datedebut.HasValue)
                    entete += "Periode DU : " + datedebut.Value.ToShortDateString();
                else
                    entete += "Periode DU : .................";
                if (datefin.HasValue)
                    entete += " AU : " + datefin.Value.ToShortDateString();
                else
                    entete += " AU : .................";

                ds.journalproduits = mylist;
                ds.paramstring = entete;
                string myreport = "0";
                // The command parameter picks the report: null, empty or "0" prints
                // "journalproduit", "1" prints "journalproduit2", and "2" prints
                // "journalproduit3"; any other value prints nothing.
                if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    myreport = obj.ToString();
                switch (myreport)
                {
                    case "0":
                        mycalcul.ShowReport(ds, "journalproduit");
                        break;
                    case "1":
                        mycalcul.ShowReport(ds, "journalproduit2");
                        break;
                    case "2":
                        mycalcul.ShowReport(ds, "journalproduit3");
                        break;
                }

            }
            catch (Exception ex)
            {

                
            }
            return;
        }
        void remplir_griddet()
        {
        }
        public journalproduit Mycurrentjournal
        {
            get
            {
                return mycurrentjournal;
            }
            set
            {
                if (mycurrentjournal == value) return;
                mycurrentjournal = value;
                RaisePropertyChanged("Mycurrentjournal");
            }
        }
        /// <summary>
        /// Consulter assigns the backing field directly and raises "detjournalproduits" itself,
        /// after clearing the previous collection.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }
        public Syncfusion.UI.Xaml.Grid.SfDataGrid grid_detail2 { get; set; }





        journalproduit mycurrentjournal;
        ObservableCollection<journalproduit> _detjournalproduits;

        /// <summary>
        /// Each assignment notifies, even when the id is unchanged. Once the grid has been captured
        /// (_is_first false) and while refrechcolumns is true, it also sends the string
        /// "Myviewrefrech" through the default Messenger.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                {

                    Messenger.Default.Send<string>("Myviewrefrech");
                   
                }
            }
        }
        int _Myviewid;

        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        masterview _Selectedview;

        /// <summary>
        /// Reloads the saved views for "journalproduitView" on every read and overwrites _view, so
        /// a list given to the setter is replaced on the next read. Returns null if the load
        /// throws.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("journalproduitView", mycontext);
                    return _view;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        List<masterview> _view;



        [Command]
        public void Edit(journalproduit projectionEntity)
        {
            try
            {
                
                dynamic viewmodel;             
               string  vkey = "";               
                string vtitre = "";
                if (projectionEntity != null)
                {
                   // Each editor gets an isolated unit of work keyed by docid. viewmodel is
                   // dynamic, so ParentViewModel is bound at run time on whichever view model type
                   // the case creates.
                   ViewModelInitInfo info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, PrimaryKey = projectionEntity.docid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    switch (projectionEntity.typeid)
                    {
                        case (int)Typedocuments2.Devis:
                            vkey = string.Format("cdevis {0}", projectionEntity.docid);
                            vtitre = string.Format("Devis CLient {0}", projectionEntity.docnumero);
                            viewmodel = cdevisViewModel.Create(null, info,vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                            {
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            }
                                
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdevisView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.CommandeVente:
                            vkey = string.Format("ccommande {0}", projectionEntity.docid);
                            vtitre = string.Format("Commande CLient {0}", projectionEntity.docnumero);
                            viewmodel = ccommandeViewModel.Create(null, info, vkey, null);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ccommandewindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ccommandeView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Livraison:
                            vkey = string.Format("cbl {0}", projectionEntity.docid);
                            vtitre = string.Format("BL CLient {0}", projectionEntity.docnumero);
                            viewmodel = cblViewModel.Create(null, info, vkey,0);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.FactureVente:
                            vkey = string.Format("cfacture {0}", projectionEntity.docid);
                            vtitre = string.Format("Facture CLient {0}", projectionEntity.docnumero);
                            viewmodel = cfactureViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfacturewindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfactureView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Ticket:
                            vkey = string.Format("cticket {0}", projectionEntity.docid);
                            vtitre = string.Format("Ticket CLient {0}", projectionEntity.docnumero);
                            viewmodel = cticketViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cticketwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cticketView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.RetourVente:
                            vkey = string.Format("cbr {0}", projectionEntity.docid);
                            vtitre = string.Format("Retour CLient {0}", projectionEntity.docnumero);
                            viewmodel = cbrViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cbrwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cbrView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.AvoirVente:
                            vkey = string.Format("cavoir {0}", projectionEntity.docid);
                            vtitre = string.Format("Avoir CLient {0}", projectionEntity.docnumero);
                            viewmodel = cavoirViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cavoirwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cavoirView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        


                        // The stock types open one fixed view whatever saisiegridrow says;
                        // Transfert always uses its window view.
                        case (int)Typedocuments2.Sortie:
                            vkey = string.Format("bonsortie {0}", projectionEntity.docid);
                            vtitre = string.Format("Bon Sortie {0}", projectionEntity.docnumero);
                            viewmodel = bonsortieViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bonsortieView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Entree:
                            vkey = string.Format("bonentree {0}", projectionEntity.docid);
                            vtitre = string.Format("Avoir Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = bonentreeViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bonentreeView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Transfert:
                            vkey = string.Format("bontransfert {0}", projectionEntity.docid);
                            vtitre = string.Format("Transfert {0}", projectionEntity.docnumero);
                            viewmodel = bontransfertViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new bontransfertwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Inventaire:
                            vkey = string.Format("inventaire {0}", projectionEntity.docid);
                            vtitre = string.Format("Inventaire {0}", projectionEntity.docnumero);
                            viewmodel = inventaireViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new InventaireView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Production:
                            vkey = string.Format("fichesuiveuse {0}", projectionEntity.docid);
                            vtitre = string.Format("Ordre de fabrication {0}", projectionEntity.docnumero);
                            viewmodel = fichesuiveuseViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fichesuiveuseView() { DataContext = viewmodel }, vtitre, vkey));
                            break;

                        // The price request also ignores saisiegridrow and opens its single view.
                        case (int)Typedocuments2.DemandePrix:
                            vkey = string.Format("fdevis {0}", projectionEntity.docid);
                            vtitre = string.Format("Devis Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = fdevisViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fdevisView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.CommandeAchat:
                            vkey = string.Format("fcommande {0}", projectionEntity.docid);
                            vtitre = string.Format("Commande Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = fcommandeViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fcommandewindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fcommandeView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.Reception:
                            vkey = string.Format("fbl {0}", projectionEntity.docid);
                            vtitre = string.Format("BL Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = fblViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fblView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.FactureAchat:
                            vkey = string.Format("ffacture {0}", projectionEntity.docid);
                            vtitre = string.Format("Facture Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = ffactureViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffacturewindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffactureView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.RetourAchat:
                            vkey = string.Format("fbr {0}", projectionEntity.docid);
                            vtitre = string.Format("Retour Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = fbrViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fbrwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fbrView() { DataContext = viewmodel }, vtitre, vkey));
                            break;
                        case (int)Typedocuments2.AvoirAchat:
                            vkey = string.Format("favoir {0}", projectionEntity.docid);
                            vtitre = string.Format("Avoir Fournisseur {0}", projectionEntity.docnumero);
                            viewmodel = favoirViewModel.Create(null, info, vkey);
                            viewmodel.ParentViewModel = this;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new favoirwindowView(viewmodel) { DataContext = viewmodel }, vtitre, vkey));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new favoirView() { DataContext = viewmodel }, vtitre, vkey));
                            break;

                    }

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }


        }


        [Command]
        public void Consulter()
        {
            try
            {
                // pb is static, so another instance running Consulter replaces this reference. The
                // dialog is shown at 10 and is not advanced any further here.
                pb = new  ProgressDialog();

                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                RaisePropertyChanged("ISOPEN");
                string myentete = null;
                bool isproduit;
                bool isfamille;
                bool isfournisseur;
                List<int?> distcategory4id;
                List<int?> distcategoryid;
                List<int> distfamilleid;
                List<int> distsousfamilleid;
                List<int> distsiteid;
                bool issite;
                distsiteid = new List<int>();
                distfamilleid = new List<int>();
                distsousfamilleid = new List<int>();
                distcategoryid = new List<int?>();
                distcategory4id = new List<int?>();
                List<int> myiddocs = new List<int>();
                distsiteid = null;
                myiddocs = null;
                distfamilleid = null;
                distsousfamilleid = null;
                distcategoryid = null;
                distcategory4id = null;
                issite = true;
                // Unlike calcul_recapjournal, any non-null selection here becomes a filter, even
                // one covering the whole table; null means that dimension is unfiltered. The typed
                // foreach loops throw on items of the wrong type.
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (site t in Selectedsites)
                    {
                        distsiteid.Add(t.siteid);
                    }
                }
                myentete = SelectedProduct != null ? "Produit : " + SelectedProduct.produitlibelle + " || " : null;
                
                if (Selectedfamilles != null)
                {
                    distfamilleid = new List<int>();
                    myentete += "Famille : ";
                    foreach (famille t in Selectedfamilles)
                    {
                        distfamilleid.Add(t.familleid);
                        myentete += t.famillelibelle;
                    }
                    myentete += " || ";
                }
                
               
                if (Selectedsousfamilles != null)
                {
                    myentete += "Sous Famille : ";
                    distsousfamilleid = new List<int>();
                    foreach (sousfamille t in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(t.sousfamilleid);
                        myentete += t.sousfamillelibelle;
                    }
                    myentete += " || ";
                }
                
                if (Selectedcategorys != null)
                {
                    distcategoryid = new List<int?>();
                    foreach (var t in Selectedcategorys)
                    {
                        distcategoryid.Add((t as Galvalia.Model.category).categoryid);
                    }
                }
                if (Selectedcategory4s != null)
                {
                    distcategory4id = new List<int?>();
                    foreach (var t in Selectedcategory4s)
                    {
                        distcategory4id.Add((t as Galvalia.Model.category4).category4id);
                    }
                }
                if (Selecteddocuments != null)
                {
                    myiddocs = new List<int>();
                    foreach (var t in Selecteddocuments)
                    {
                        myiddocs.Add((t as Galvalia.Common.TypeDocs).docid);
                    }
                }
                myentete += SelectedClient != null ? "Client : " + SelectedClient.nom + " || " : null;
                myentete += SelectedFournisseur != null ? "Fournisseur : " + SelectedFournisseur.nom : null;

                
                CurrentFiltre = myentete;
                List<int> mycatids = new List<int>();
                // The old collection is emptied before it is replaced, so anything still bound to
                // it shows no stale rows.
                if (detjournalproduits != null)
                    detjournalproduits.Clear();
                var ddebut = datedebut == null ? datedebut : datedebut.Value.Date;
                var dfin = datefin == null ? datefin : datefin.Value.Date;
                var mheure = heuredebut == null ? null : (TimeSpan?)heuredebut.Value.TimeOfDay;
                var mheure1 = heurefin == null ? null : (TimeSpan?)heurefin.Value.TimeOfDay;
                isproduit = false;
                if (SelectedProduct != null)
                    isproduit = true;
                 isfournisseur = false;
                if (SelectedFournisseur != null)
                    isfournisseur = true;
                var vprodid = isproduit == false ? null : (long?)SelectedProduct.produitid;
                // In client mode the pinned ClientId is used even when a client is also selected.
                var fclientid = IsClientMode ? ClientId : (SelectedClient == null ? null : (long?)SelectedClient.clientid);
                var ffournisseurid = isfournisseur == false ? null : (long?)SelectedFournisseur.fournisseurid;
                // The bounds go to the function with their time of day. Example: the constructor's
                // defaults send today 00:00 and today 23:59:00.
                var vmindatedebut = datedebut == null ? null : (DateTime?)datedebut.ToDateTime();
                var vmaxdatedebut = datefin == null ? null : (DateTime?)datefin.ToDateTime();
                // vside is true for any display type other than ValeurID 0, and vormode true
                // selects the grouped branch below.
                var vside = Selectedtypeaffichage == null || Selectedtypeaffichage.ValeurID == 0 ? false : true;
                var vormode = SelectedMode == null || SelectedMode.ValeurID == 0 ? false : true;
                // These locals hide the properties of the same name. A null or empty type
                // selection enables all three; otherwise each flag follows its ValeurID. Example:
                // selecting only "Achat" (1) gives ISVENTE false, ISACHAT true and ISSTOCK false.
                bool ISVENTE = ((Selectedtypedocuments == null || Selectedtypedocuments.Count == 0 || Selectedtypedocuments.Any(x => x.ValeurID == 0))) ? true : false;
                bool ISACHAT = ((Selectedtypedocuments == null || Selectedtypedocuments.Count == 0 || Selectedtypedocuments.Any(x => x.ValeurID == 1))) ? true : false;
                bool ISSTOCK =((Selectedtypedocuments == null || Selectedtypedocuments.Count == 0 || Selectedtypedocuments.Any(x => x.ValeurID==2))) ? true : false;


                if (IsClientMode)
                {
                    ISVENTE = true;
                    ISACHAT = false;
                    ISSTOCK = false;
                }
                // Each flag is then narrowed by the user's matching right. If a right check
                // throws, that flag and the ones after it keep the values they had before the
                // checks.
                try
                {
                    ISVENTE = ISVENTE && mydbinit.verifdroitbyname("journalproduitvente");
                    ISACHAT = ISACHAT && mydbinit.verifdroitbyname("journalproduitachat");
                    ISSTOCK = ISSTOCK && mydbinit.verifdroitbyname("journalproduitstock");
                }
                catch (Exception)
                {


                }
                // When reached through DoWork, this runs on the UI thread and blocks it for 200
                // ms.
                Thread.Sleep(200);
                List<journalproduit> myjournalproduitlist = new List<journalproduit>();
                
        // A separate context serves the function call and the product list, and it is disposed at
        // the end of the block. The transformation queries use mycontext instead.
        using (var appBL = new departmentContext())
                {

                    // alldocs is true when no document type entries were picked, and it is sent
                    // along with myiddocs.
                    bool alldocs = (myiddocs != null && myiddocs.Count != 0) ? false : true;
                    // EF Core's FromSql turns each interpolated value into a database parameter,
                    // so the 21 values are not pasted into the SQL text, and their position must
                    // match the parameter order of getjournalproduit. The view model sends null
                    // for every filter that is not set; the constant true fills one argument slot.
                    List<getjournalproduit> ss = appBL.getjournalproduit.FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({vprodid},{fclientid},{ffournisseurid},{vmindatedebut},{vmaxdatedebut},{ISVENTE},{ISACHAT},{ISSTOCK},{vside},{distsiteid},{distfamilleid},{distsousfamilleid},{myiddocs},{true},{mydbinit.ignoreticket},{alldocs},{distcategoryid},{distcategory4id},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})").ToList();
                    if (vormode == false)
                    {
                        // All products are loaded so the produit entity can be attached to each
                        // row. The left join keeps function rows without a matching product and
                        // leaves their produit null.
                        var cp = appBL.produits.ToList();
                        // vtierid becomes fournisseurid on "Achat" rows and clientid on "Vente"
                        // rows, and 0 otherwise. transfere compares the transferred quantity with
                        // the entry quantity for purchases, and with the exit quantity for every
                        // other type. Example: a row that is not a purchase, with vqtesortie 5 and
                        // vqtetrans 5, gets transfere true.
                        myjournalproduitlist = ss.GroupJoin(cp,
                             l1 => l1.vproduitid,
                             l2 => l2.produitid,
                             ((x, det2) => new { x, det2 }))
                             .SelectMany(a => a.det2.DefaultIfEmpty(), (a, stk2) => new journalproduit
                             {
                                 produitid = a.x.vproduitid,
                                 produitlibelle = a.x.vproduitlibelle,
                                 produitcode = a.x.vproduitcode,
                                 reference = a.x.vreference,
                                 docnumero = a.x.vdocnumero,
                                 description = a.x.vdescription,
                                 docid = a.x.vdocid,
                                 detid = a.x.vdetid,
                                 fournisseurid = a.x.vtierid != null && a.x.vdoctype == "Achat" ? a.x.vtierid.Value : 0,
                                 clientid = a.x.vtierid != null && a.x.vdoctype == "Vente" ? a.x.vtierid.Value : 0,
                                 familleid = a.x.vfamilleid,
                                 sousfamilleid = a.x.vsousfamilleid,
                                 famillelibelle = a.x.vfamille,
                                 sousfamillelibelle = a.x.vsousfamille,
                                 category4id = a.x.vcategory4id,
                                 categoryid = a.x.vcategoryid,
                                 category4libelle = a.x.vcategory4libelle,
                                 categorylibelle = a.x.vcategorylibelle,
                                 qte = a.x.vqteentree,
                                 qte2 = a.x.vqtesortie,
                                 qtediff = 0,
                                 qtetrans = a.x.vqtetrans,
                                 totalht = a.x.vtotalht,
                                 ht = a.x.vht,
                                 ttc = a.x.vttc,
                                 remise = a.x.vremise,
                                 totalhtnet = a.x.vtotalhtnet,
                                 totalttc = a.x.vtotalttc,
                                 totalttcnet = a.x.vtotalttcnet,
                                 tva = a.x.vtva,
                                 siteid = a.x.vsiteid,
                                 commercial = a.x.vcommercial,
                                 sitelibelle = a.x.vsitelibelle,
                                 date = a.x.vdate,
                                 typeid = a.x.vtypeid,
                                 doclibelle = a.x.vdoclibelle,
                                 doctype = a.x.vdoctype,
                                 tiers = a.x.vtiers,
                                 piecetype = a.x.vpiecetype,
                                 transfere = a.x.vdoctype == "Achat" ? a.x.vqteentree == a.x.vqtetrans : a.x.vqtesortie == a.x.vqtetrans,
                                 siterecepteurid = a.x.vsiterecepteurid,
                                 siterecepteurlibelle = a.x.vsiterecepteurlibelle,
                                 produit = stk2,
                                 Taille = a.x.vtaille,
                                 Couleur = a.x.vcouleur,
                                 frsid = a.x.vfrsid,
                                 frslibelle = a.x.vfrslibelle
                             }).ToList();

                        // Transformation rows are added only when modetransformation is positive
                        // and stock documents are allowed for this selection and user.
                        if (mydbinit.modetransformation > 0 & ISSTOCK)
                        {
                            
                                List<long> produitids = new List<long>();
                                // Loads the products matching the supplier, category and family
                                // filters (not the single-product filter). The result serves both
                                // as the id restriction and as the join partner below.
                                var prodids = mycontext.produitsviews.AsNoTracking().Where(x => (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                                 (distcategory4id != null ? x.category4id != null && distcategory4id.Contains((int)x.category4id) : true) && (distcategoryid != null ? x.categoryid != null && distcategoryid.Contains((int)x.categoryid) : true)
                                   && (distfamilleid != null ? distfamilleid.Contains(x.familleid) : true) && (distsousfamilleid != null ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                                    ).ToList();
                                // The product-id restriction only applies when a supplier,
                                // category or family filter is active. Otherwise produitids stays
                                // empty, which the query below treats as no product restriction.
                                if (isfournisseur || distcategory4id != null || distcategoryid != null || distfamilleid != null || distsousfamilleid != null)
                                    produitids = prodids.Select(x => x.produitid).ToList();
                                // Transformations are restricted to the selected product on either
                                // side, to the period and sites, and, when produitids is not
                                // empty, to listed products on either side. The date tests check
                                // ddebut and dfin for null but compare against the full datedebut
                                // and datefin values.
                                List<Galvalia.Model.bontransformation> trans = Galvalia.Model.bontransformation.GetInfo(mycontext.bontransformations.AsNoTracking().Where(x => true && (isproduit ? x.produitcibleid == vprodid || x.produitsourceid == vprodid : true) &&
                                  (ddebut != null ? x.datetransformation >= datedebut.ToDateTime() : true) && (dfin != null ? x.datetransformation <= datefin.ToDateTime() : true) &&
                                  (distsiteid != null ? distsiteid.Contains(x.siteid) : true) &&
                                  (produitids.Any() ? produitids.Any(vv => vv == x.produitcibleid) || produitids.Any(vv => vv == x.produitsourceid) : true))
                                  ).ToList();
                                // Each transformation can give two rows, joined with the filtered
                                // products. The entry ("Entrée.Transformation") is for the target
                                // product with qte = qtecible; the exit ("Sortie.Transformation")
                                // is for the source product with qte2 = qtesource. Amounts on both
                                // rows are the matched product's purchase price times qtesource,
                                // rounded to 3 decimals: for example, qtesource 4 and ht_achat 2.5
                                // give totalht 10.000. A side whose product is outside the
                                // filtered list gives no row. typeid is 0 and doctype is "Stock".
                                var myitems = trans.Join(prodids, t => t.produitcibleid, p => p.produitid, (t, p) => new journalproduit { produitid = p.produitid, produitlibelle = p.produitlibelle, produitcode = p.produitcode, reference = p.reference, docnumero = t.transformationnumero, description = t.description, docid = t.bontransformationid, detid = t.bontransformationid, familleid = p.familleid, sousfamilleid = p.sousfamilleid, famillelibelle = p.famillelibelle, sousfamillelibelle = p.sousfamillelibelle, category4id = p.category4id, categoryid = p.categoryid, category4libelle = p.category4libelle, categorylibelle = p.categorylibelle, qte = t.qtecible, qte2 = 0, qtediff = 0, totalht = Math.Round(p.ht_achat * t.qtesource, 3), ht = p.ht_achat, ttc = p.ttc_achat, totalhtnet = Math.Round(p.ht_achat * t.qtesource, 3), totalttc = Math.Round(p.ttc_achat * t.qtesource, 3), totalttcnet = Math.Round(p.ttc_achat * t.qtesource, 3), tva = p.tvaachat, siteid = t.siteid, sitelibelle = t.site.libelle, date = t.datetransformation, typeid = 0, doclibelle = "Entrée.Transformation", doctype = "Stock", produit = t.produitcible, frsid = p.fournisseurid })
                                          .Concat(trans.Join(prodids, t => t.produitsourceid, p => p.produitid, (t, p) => new journalproduit { produitid = p.produitid, produitlibelle = p.produitlibelle, produitcode = p.produitcode, reference = p.reference, docnumero = t.transformationnumero, description = t.description, docid = t.bontransformationid, detid = t.bontransformationid, familleid = p.familleid, sousfamilleid = p.sousfamilleid, famillelibelle = p.famillelibelle, sousfamillelibelle = p.sousfamillelibelle, category4id = p.category4id, categoryid = p.categoryid, category4libelle = p.category4libelle, categorylibelle = p.categorylibelle, qte = 0, qte2 = t.qtesource, qtediff = 0, totalht = Math.Round(p.ht_achat * t.qtesource, 3), ht = p.ht_achat, ttc = p.ttc_achat, totalhtnet = Math.Round(p.ht_achat * t.qtesource, 3), totalttc = Math.Round(p.ttc_achat * t.qtesource, 3), totalttcnet = Math.Round(p.ttc_achat * t.qtesource, 3), tva = p.tvaachat, siteid = t.siteid, sitelibelle = t.site.libelle, date = t.datetransformation, typeid = 0, doclibelle = "Sortie.Transformation", doctype = "Stock", produit = t.produitsource, frsid = p.fournisseurid }))
                                          .ToList();
                                myjournalproduitlist.AddRange(myitems);
                            

                        }

                    }
                    else
                    {
                        if (ss == null) { ss = new List<getjournalproduit>(); }
                        // In grouped mode, transformation rows are added to ss as function-shaped
                        // rows before grouping, so they fold into the per-product totals.
                        if (mydbinit.modetransformation > 0 & ISSTOCK)
                        {
                           
                                var prodids = mycontext.produitsviews.AsNoTracking().Where(x => (isfournisseur ? x.fournisseurid == ffournisseurid : true) &&
                                (distcategory4id != null ? x.category4id != null && distcategory4id.Contains((int)x.category4id) : true) && (distcategoryid != null ? x.categoryid != null && distcategoryid.Contains((int)x.categoryid) : true)
                                && (distfamilleid != null ? distfamilleid.Contains(x.familleid) : true) && (distsousfamilleid != null ? distsousfamilleid.Contains(x.sousfamilleid) : true)).ToList();
                                // Unlike standard mode, produitids is always the full filtered
                                // product list here, so an empty prodids list means no product
                                // restriction.
                                List<long> produitids = prodids.Select(x => x.produitid).ToList();
                                List<Galvalia.Model.bontransformation> trans = Galvalia.Model.bontransformation.GetInfo(mycontext.bontransformations.AsNoTracking().Where(x => true && (isproduit ? x.produitcibleid == vprodid || x.produitsourceid == vprodid : true) &&
                                  (ddebut != null ? x.datetransformation >= datedebut.ToDateTime() : true) && (dfin != null ? x.datetransformation <= datefin.ToDateTime() : true) &&
                                  (distsiteid != null ? distsiteid.Contains(x.siteid) : true) && (produitids.Any() ? produitids.Contains(x.produitcibleid) || produitids.Any(vv => vv == x.produitsourceid) : true))
                                  ).ToList();

                                var myss = trans.Join(prodids, t => t.produitcibleid, p => p.produitid, (t, p) => new getjournalproduit { vproduitid = p.produitid, vproduitlibelle = p.produitlibelle, vproduitcode = p.produitcode, vreference = p.reference, vdocnumero = t.transformationnumero, vdescription = t.description, vdocid = t.bontransformationid, vdetid = t.bontransformationid, vfamilleid = p.familleid, vsousfamilleid = p.sousfamilleid, vfamille = p.famillelibelle, vsousfamille = p.sousfamillelibelle, vcategory4id = p.category4id, vcategoryid = p.categoryid, vcategory4libelle = p.category4libelle, vcategorylibelle = p.categorylibelle, vqteentree = t.qtecible, vqtesortie = 0, vtotalht = Math.Round(p.ht_achat * t.qtesource, 3), vht = p.ht_achat, vttc = p.ttc_achat, vtotalhtnet = Math.Round(p.ht_achat * t.qtesource, 3), vtotalttc = Math.Round(p.ttc_achat * t.qtesource, 3), vtotalttcnet = Math.Round(p.ttc_achat * t.qtesource, 3), vtva = p.tvaachat, vsiteid = t.siteid, vsitelibelle = t.site.libelle, vdate = t.datetransformation, vtypeid = 0, vdoclibelle = "Entrée.Transformation", vdoctype = "Stock", vfrsid = p.fournisseurid })
                                  .Concat(trans.Join(prodids, t => t.produitsourceid, p => p.produitid, (t, p) => new getjournalproduit { vproduitid = p.produitid, vproduitlibelle = p.produitlibelle, vproduitcode = p.produitcode, vreference = p.reference, vdocnumero = t.transformationnumero, vdescription = t.description, vdocid = t.bontransformationid, vdetid = t.bontransformationid, vfamilleid = p.familleid, vsousfamilleid = p.sousfamilleid, vfamille = p.famillelibelle, vsousfamille = p.sousfamillelibelle, vcategory4id = p.category4id, vcategoryid = p.categoryid, vcategory4libelle = p.category4libelle, vcategorylibelle = p.categorylibelle, vqteentree = 0, vqtesortie = t.qtesource, vtotalht = Math.Round(p.ht_achat * t.qtesource, 3), vht = p.ht_achat, vttc = p.ttc_achat, vtotalhtnet = Math.Round(p.ht_achat * t.qtesource, 3), vtotalttc = Math.Round(p.ttc_achat * t.qtesource, 3), vtotalttcnet = Math.Round(p.ttc_achat * t.qtesource, 3), vtva = p.tvaachat, vsiteid = t.siteid, vsitelibelle = t.site.libelle, vdate = t.datetransformation, vtypeid = 0, vdoclibelle = "Sortie.Transformation", vdoctype = "Stock", vfrsid = p.fournisseurid }));
                                ss.AddRange(myss);
                            
                        }
                        // Rows are ordered by date before grouping, and LINQ grouping keeps that
                        // order inside each group, so every FirstOrDefault takes the earliest
                        // row's values, including its date. One row results per product, doctype
                        // and doclibelle, with the quantities, totalht, ht, remise and totalhtnet
                        // summed. Example: two rows of one product sharing doctype and doclibelle,
                        // with exits 3 and 2, give one row with qte2 5 dated at the earlier row.
                        myjournalproduitlist = ss.OrderBy(x => x.vdate).GroupBy(x => new { x.vproduitid, x.vdoctype, x.vdoclibelle }).Select(x => new journalproduit
                        {
                            produitid = x.Key.vproduitid,
                            produitlibelle = x.Select(j => j.vproduitlibelle).FirstOrDefault(),
                            produitcode = x.Select(j => j.vproduitcode).FirstOrDefault(),
                            reference = x.Select(j => j.vreference).FirstOrDefault(),
                            description = x.Select(j => j.vdescription).FirstOrDefault(),
                            docid = x.Select(j => j.vdocid).FirstOrDefault(),
                            detid = x.Select(j => j.vdetid).FirstOrDefault(),
                            familleid = x.Select(j => j.vfamilleid).FirstOrDefault(),
                            sousfamilleid = x.Select(j => j.vsousfamilleid).FirstOrDefault(),
                            category4id = x.Select(j => j.vcategory4id).FirstOrDefault(),
                            categoryid = x.Select(j => j.vcategoryid).FirstOrDefault(),
                            famillelibelle = x.Select(j => j.vfamille).FirstOrDefault(),
                            sousfamillelibelle = x.Select(j => j.vsousfamille).FirstOrDefault(),
                            category4libelle = x.Select(j => j.vcategory4libelle).FirstOrDefault(),
                            categorylibelle = x.Select(j => j.vcategorylibelle).FirstOrDefault(),
                            qte = x.Sum(j => j.vqteentree),
                            qte2 = x.Sum(j => j.vqtesortie),
                            qtetrans = x.Sum(j => j.vqtetrans),
                            totalht = x.Sum(j => j.vtotalht),
                            ht = x.Sum(j => j.vht),
                            ttc = x.Select(j => j.vttc).FirstOrDefault(),                           
                            remise = x.Sum(j => j.vremise),
                            totalhtnet = x.Sum(j => j.vtotalhtnet),
                            tva = x.Select(j => j.vtva).FirstOrDefault(),
                            siteid = x.Select(j => j.vsiteid).FirstOrDefault(),
                            date = x.Select(j => j.vdate).FirstOrDefault(),
                            typeid = x.Select(j => j.vtypeid).FirstOrDefault(),
                            doclibelle = x.Select(j => j.vdoclibelle).FirstOrDefault(),
                            doctype = x.Select(j => j.vdoctype).FirstOrDefault(),
                            piecetype = x.Select(j => j.vpiecetype).FirstOrDefault()
            }).ToList()
                            ;



                    }

                    // The running balance follows the list's order at this point, before the date
                    // sort below. In standard mode that order is the function's rows followed by
                    // any appended transformation rows. Example: entry 10, then exit 4, then entry
                    // 3 give qtediff 10, 6 and 9.
                    decimal mysoldecum = 0;
                    foreach (var item in myjournalproduitlist)
                    {
                        mysoldecum += item.qte - item.qte2;
                        item.qtediff = mysoldecum;
                    }
                }
               

                        // Rows are shown by date, then by typeid, and each row's qtediff keeps the
                        // value computed in the earlier order.
                        _detjournalproduits = new ObservableCollection<journalproduit>(myjournalproduitlist.OrderBy(x => x.date).ThenBy(x => x.typeid));
                RaisePropertyChanged("detjournalproduits");
                
                // Totals over the displayed rows: Mytotstock sums the entries, Mytotstocksortie
                // sums the exits, and Mytotreste is their difference; for example, 25 in and 18
                // out give 7.
                Mytotstock = detjournalproduits.Sum(x => x.qte);
                RaisePropertyChanged("Mytotstock");
                Mytotstocksortie = detjournalproduits.Sum(x => x.qte2);
                RaisePropertyChanged("Mytotstocksortie");
                Mytotreste = Mytotstock - Mytotstocksortie;
                RaisePropertyChanged("Mytotreste");
              
                RaisePropertyChanged("CurrentFiltre");
             
            }
            catch (Exception ex)
            {
                // The dialog is closed before the error box appears, and finally then calls Close
                // a second time.
                if (pb != null)
                    pb.Close();
                MessageBox.Show(ex.Message);
            }

            finally
            {
                if (pb != null)
                    pb.Close();
            }
        }

        public decimal Mytotstock { get; set; }
        public decimal Mytotstocksortie { get; set; }
        public decimal Mytotachat { get; set; }
        public decimal Mytotvente { get; set; }
        public decimal Mytotreste { get; set; }

        [Command]
        public void MyValider()
        {
            try
            {
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void Valider()
        {
            try
            {
                Consulter();
            }
            catch (Exception ex)
            {
            }
        }


        [Command]
        public virtual void MyReset()
        {
            try
            {
                if (IsClientMode)
                    return;
                SelectedClient = null;
                SelectedProduct = null;
                SelectedFournisseur = null;
                selectedsites = null;
                selectedfamilles = null;
                selectedsousfamilles = null;
                selectedcategorys = null;
                selectedcategory4s = null;
                RaisePropertyChanged("Selectedcategory4s");
                RaisePropertyChanged("selectedsites");
                RaisePropertyChanged("Selectedfamilles");
                RaisePropertyChanged("Selectedsousfamilles");
                RaisePropertyChanged("Selectedcategorys");
                RaisePropertyChanged("SelectedClient");
                RaisePropertyChanged("SelectedProduct");
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                if (!IsClientMode)
                    DevAVDbViewModel.DefaultMenu.RemoveByid("journalproduitView");
                mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }

 

        /// <summary>
        /// Every read builds a new collection from the whole sites table through mycontext, so the
        /// "all selected" checks in calcul_recapjournal query the table again. A value given to the
        /// setter is replaced on the next read.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites);
                    return _sites;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }

        /// <summary>
        /// Same pattern as sites, reloading the categories table on every read.
        /// </summary>
        public ObservableCollection<category> categorys
        {
            get
            {
                try
                {
                    _categorys = new ObservableCollection<category>(mycontext.categories);
                    return _categorys;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _categorys = value;
                RaisePropertyChanged("categorys");
            }
        }
        
        /// <summary>
        /// Same pattern as sites, reloading categories4 on every read.
        /// </summary>
        public ObservableCollection<category4> category4s
        {
            get
            {
                try
                {
                    _category4s = new ObservableCollection<category4>(mycontext.categories4);
                    return _category4s;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _category4s = value;
                RaisePropertyChanged("category4s");
            }
        }
         

        /// <summary>
        /// Same pattern as sites, reloading the sub-families on every read.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        /// <summary>
        /// Same pattern as sites, reloading the families on every read.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }
        /// <summary>
        /// Built anew from the database on every read through client.GetclientInfo, and the getter
        /// does not read the setter's field. Filtrer and UpdateClientFilter each trigger a load
        /// through it.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients,false));
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }
        /// <summary>
        /// Like LookUpclients, this reloads the suppliers on every read and ignores the setter's
        /// field.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        /// <summary>
        /// Like LookUpclients, this reloads the products through produit.GetProduitInfo2 on every
        /// read.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits));
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }
        /// <summary>
        /// Returns a plain instance built with new.
        /// </summary>
        public static journalproduitViewModel Create()
        {
            return new journalproduitViewModel();
        }

        /// <summary>
        /// Shared by every instance of this view model; Consulter assigns a new dialog at each run.
        /// </summary>
        private static ProgressDialog pb = null;


    }
}
