/*
 * Shows products in a DevExpress grid and lets the user filter, group, print, import and export
 * them, and open or delete single products in tabs. The constructor picks a saved grid layout, and
 * `loadgrid` later captures the grid, applies that layout and turns on layout-change messages.
 * Filtering has two layers that meet in `filterProduit`. One is a single group chosen through
 * `RemplirGroupe` and `SelectedGroupe`. The other is multi-select lists of families, subfamilies,
 * categories and suppliers. They are combined into one `FilterExpression` for the base collection.
 * `Valider` runs that filter and rebuilds the summary text, and it is triggered by picking a
 * group, by `MyReset` and by the command bound to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over `produit` entities keyed by `Int64`, with the unit of work type
    /// taken from `departmentContextDataModel`.
    /// </summary>
    public class produit0CollectionViewModel : Galvalia.Common.CollectionViewModel<produit, Int64, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Type value given to the constructor and also passed into the projection query built in
        /// the base constructor call.
        /// </summary>
        private Int32 Myinittypeprodid;
        /// <summary>
        /// Set by the first `OnLoaded`, so the default "Fournisseur" grouping is applied only once
        /// per instance.
        /// </summary>
        private Boolean _isloaded;
        /// <summary>
        /// Stays true until `loadgrid` runs, which keeps `Myviewid` changes made during
        /// construction from sending the refresh message before any grid exists.
        /// </summary>
        Boolean _is_first=true;
        private Int32 _Myviewid;
        /// <summary>
        /// Gates both the layout message in the `Myviewid` setter and the view-list reload in
        /// `Refresh`; nothing shown here sets it to false.
        /// </summary>
        private Boolean refrechcolumns = true;
        private masterview _Selectedview;
        /// <summary>
        /// Backing list for `Lookupviews`, filled from the database each time the getter runs.
        /// </summary>
        private List<masterview> _view;

        /// <summary>
        /// Id of the saved grid layout (a `masterview`) that `loadgrid` passes to `Affectcolumns`.
        /// </summary>
        public Int32 Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                // Sends the "Myviewrefrech" message through the default messenger only after
                // `loadgrid` has cleared `_is_first`, so the constructor's choice of default view
                // is applied by `loadgrid` directly rather than by message.
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
    
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged(x => x.Selectedview);
            }
        }
        /// <summary>
        /// Saved grid layouts stored under the "produitCollectionView" name. Each read runs a new
        /// query and overwrites `_view`, so a value given to the setter is replaced on the next
        /// read.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("produitCollectionView", this.mycontext);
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
                RaisePropertyChanged(x => x.Lookupviews);

            }
        }


        /// <summary>
        /// Factory used by callers, creating the instance through `ViewModelSource` so the
        /// DevExpress POCO features used here (`RaisePropertyChanged` lambdas, `[Command]` methods)
        /// work.
        /// </summary>
        public static produit0CollectionViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, Int32 inittypeprodid = 0)
        {
            return ViewModelSource.Create(() => new produit0CollectionViewModel(unitOfWorkFactory, inittypeprodid));
        }
        /// <summary>
        /// A null factory falls back to the shared department unit-of-work factory. The base lists
        /// `produits` through `produit.GetProduitInfo`, with `false` and the initial type id as its
        /// extra arguments.
        /// </summary>
        public produit0CollectionViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, Int32 inittypeprodid = 0) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.produits, query => produit.GetProduitInfo(query, false, inittypeprodid))
        {
            this.Myinittypeprodid = inittypeprodid;
            // `Classename` has to be set before views are looked up, because `Refresh` and
            // `loadgrid` use it as the layout key.
            this.Classename = "produitCollectionView";
            RaisePropertyChanged(x => x.Classename);
            // Default layout choice: the first view flagged `isdefault`, else the first flagged
            // `standard`, else `Myviewid` stays 0. Each `Lookupviews` access re-queries, so the
            // fallback path reads the list twice.
            masterview m = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
            if (m != null)
            {
                Myviewid = m.masterviewid;
            }
            else
            {
                m = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                if (m != null)
                {
                    Myviewid = m.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);

                }
            }
            // Copies two global switches from `mydbinit` so the view can bind to them.
            Isbalance = mydbinit.Isbalance;
            Isbaseimport = mydbinit.isbaseimport;
            RaisePropertyChanged(x => x.Isbalance);
        }
        public Boolean Isbalance { get; set; }
        public Boolean Isbaseimport { get; set; }
        public ICommand FilterCommand { get; set; }
        /// <summary>
        /// Copies products that exist in the context built with `true` but are missing from the one
        /// built without arguments. It looks only at ids greater than the highest `produitid` in
        /// this view model's own context.
        /// </summary>
        [Command]
        public void importerprod()
        {
            ProgressDialog dlg = null;
            try
            {
                // A "No" answer leaves before any context is created or the dialog is shown.
                if (DXMessageBox.Show("Confirmation", "Voulez vous importer les articles non trouvés ?", MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                dlg = new ProgressDialog();
                departmentContext mycontext = new departmentContext(true);
                // The highest existing id is the cut-off. If `this.mycontext` has no products,
                // `last` is null and nothing is imported.
                produit last = this.mycontext.produits.AsNoTracking().OrderByDescending(x => x.produitid).FirstOrDefault();
                if (last != null)
                {
                    // Query is deferred: `Any`, `mycalcul.Count` and the `foreach` each run it
                    // against the source context.
                    IQueryable<produit> listart = mycontext.produits.AsNoTracking().Where(x => x.produitid > last.produitid);
                    Int32 po = 0;
                    if (listart != null && listart.Any())
                    {
                        departmentContext basecontext = new departmentContext();
                        // Progress maximum is derived from the number of products found, and each
                        // copied product advances the dialog by one step.
                        dlg.SetProgressProprity(1, mycalcul.Count(listart) * 100, false);
                        dlg.Show();
                        foreach (produit produitorigine in listart)
                        {
                            po++;
                            dlg.UpdateProgress(po);
                            if (produitorigine != null)
                            {
                                // A product's family is copied first when the target context lacks
                                // it, so the new product row can reference it. If the source has
                                // no such family either, nothing is added and the product is still
                                // copied.
                                if (basecontext.familles.Where(x=>x.familleid==produitorigine.familleid).FirstOrDefault() == null)
                                {
                                    famille f=mycontext.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                    if (f != null) { basecontext.familles.Add(f); }
                                    
                                }
                                // Same check for the subfamily, looked up by `sousfamilleid`.
                                if (basecontext.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                {
                                    sousfamille f = mycontext.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                    if (f != null) { basecontext.sousfamilles.Add(f); }
                                    
                                }
                                // A fresh `produit` is built field by field with the same id
                                // rather than adding the source entity. Only the listed columns
                                // are carried over; others keep their default values.
                                basecontext.produits.Add(new produit()
                                {
                                    produitid = produitorigine.produitid,
                                    produitcode = produitorigine.produitcode,
                                    produitlibelle = produitorigine.produitlibelle,
                                    produitlibellecourt = produitorigine.produitlibellecourt,
                                    typeproduitid = produitorigine.typeproduitid,
                                    familleid = produitorigine.familleid,
                                    sousfamilleid = produitorigine.sousfamilleid,
                                    reference = produitorigine.reference,
                                    uniteid = produitorigine.uniteid,
                                    ht_achat = produitorigine.ht_achat,
                                    ttc_achat = produitorigine.ttc_achat,
                                    ht_vente = produitorigine.ht_vente,
                                    ht_vente2 = produitorigine.ht_vente2,
                                    ttc_vente = produitorigine.ttc_vente,
                                    ttc_vente2 = produitorigine.ttc_vente2,
                                    fodecachat = produitorigine.fodecachat,
                                    dcachat = produitorigine.dcachat,
                                    fodecvente = produitorigine.fodecvente,
                                    dcvente = produitorigine.dcvente,
                                    tvaachat = produitorigine.tvaachat,
                                    tvavente = produitorigine.tvavente,
                                    taxefamilleid = produitorigine.taxefamilleid,
                                    barcode2 = produitorigine.barcode2,

                                });
                                // Saving after each product means a failure part-way keeps every
                                // product already copied. The catch then closes the dialog and
                                // shows the error.
                                basecontext.SaveChanges();
                            }
                        }
                        // Reached only when there were products to import; in the empty case the
                        // dialog was created but never shown.
                        dlg.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // `dlg` can still be null if the confirmation box itself threw.
                if (dlg != null) { dlg.Close(); }
                DXMessageBox.Show(exc.Message);
            }

        }
        /// <summary>
        /// Writes weighable-scale export lines to "articles.txt" in the folder held by
        /// `mydbinit.cheminbalance`, deleting any previous file first.
        /// </summary>
        [Command]
        public void exporterbalance()
        {
            StreamReader TXTReader = null;
            // A null path leaves without a message, while an empty string shows "Vérifier votre
            // chemin".
            if (mydbinit.cheminbalance == null)
            {
                return;
            }
            String path = mydbinit.cheminbalance;
            if (String.IsNullOrEmpty(path))
            {
                DXMessageBox.Show("Vérifier votre chemin");
                return;
            }
            try
            {
                // Rows come from the grid's default collection view, so only items in that view
                // are exported, and only those with `typeproduitid` 5. This needs `loadgrid` to
                // have set `grid_detail` first.
                List<produit> prodmin = CollectionViewSource.GetDefaultView(grid_detail.ItemsSource).Cast<produit>().Select(x => x).Where(x => x.typeproduitid == 5).ToList();
                if (!Directory.Exists(path)) { DXMessageBox.Show("Vérifier votre chemin"); return; }
                string filePath = Path.Combine(path, "articles.txt");
                if (File.Exists(filePath)) { File.Delete(filePath); }
                using (FileStream fs = File.Create(filePath))
                {
                    foreach (produit pr in prodmin)
                    {
                        // The label is cut to its first 20 characters, so "Fromage de chèvre frais
                        // 200g" becomes "Fromage de chèvre fr".
                        String l = pr.produitlibelle;
                        if (pr.produitlibelle.Length > 20)
                        {
                            l = pr.produitlibelle.Substring(0, 20);
                        }
                        // Weighable flag as written to the file: 1 when `ispesable` is true,
                        // otherwise 2.
                        int isp = 2;
                        if (pr.ispesable)
                        {
                            isp = 1;
                        }
                        Byte[] title = null;
                        if (mydbinit.Exporter_Formatticketbalance == true)
                        {
                            // Fields are code, code as an integer, label, price, flag, ticket
                            // format, then `dlcbalance`. With a culture using "." as decimal mark,
                            // `ttc_vente` 12.5 becomes "12.500" and then "12500". Code "0042"
                            // gives "0042,42,...". A code that `Int32.Parse` rejects throws, and
                            // the catch shows the message with the lines already written left in
                            // the file.
                            title = new UTF8Encoding(true).GetBytes(pr.codebalance + "," + Int32.Parse(pr.codebalance) + "," + l + "," + Convert.ToDecimal(pr.ttc_vente).ToString("0.000").Replace(".", "") + "," + isp + "," + mydbinit.Formatticketbalance + "," + pr.dlcbalance);
                        }
                        else
                        {
                            // Same line without the ticket-format field when
                            // `Exporter_Formatticketbalance` is not true.
                            title = new UTF8Encoding(true).GetBytes(pr.codebalance + "," + Int32.Parse(pr.codebalance) + "," + l + "," + Convert.ToDecimal(pr.ttc_vente).ToString("0.000").Replace(".", "") + "," + isp + "," + pr.dlcbalance);
                        }
                        fs.Write(title, 0, title.Length);
                        // Each record ends with the platform newline, encoded with the default
                        // encoding while the record itself is UTF-8.
                        byte[] author = Encoding.Default.GetBytes(Environment.NewLine);
                        fs.Write(author, 0, author.Length);
                    }
                }
                // Reads the finished file back and echoes each line to the console before
                // confirming the export.
                using (TXTReader = File.OpenText(filePath))
                {
                    String s = "";
                    while ((s = TXTReader.ReadLine()) != null)
                    { System.Console.WriteLine(s); }
                }
                TXTReader.Close();
                DXMessageBox.Show("Export Termier");
            }
            catch (Exception exc)
            {
                if (TXTReader != null) { TXTReader.Close(); }
                DXMessageBox.Show(exc.Message);
            }
        }
        /// <summary>
        /// Returns the base class's loaded `Entities` collection; an exception while reading it
        /// gives null.
        /// </summary>
        public ObservableCollection<produit> getcollection()
        {
            try
            {
                return Entities;
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// After the base assigns a new `Entities` collection, the grid captured by `loadgrid` is
        /// pointed at it. Before the grid is captured, only the base behaviour runs.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<produit> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);
            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;

                }

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Grid control handed in through `loadgrid`; `exporterbalance`, `Print` and
        /// `OnEntitiesAssigned` all read it.
        /// </summary>
        public GridControl grid_detail { get; set; }
        /// <summary>
        /// On the first load only, grouping is set to "Fournisseur". `RemplirGroupe` then builds
        /// the supplier groups and selects the first, which applies the filter through the
        /// `SelectedGroupe` setter.
        /// </summary>
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                if (!_isloaded)
                {
                    _isloaded = true;
                    TypeGroupe = "Fournisseur";
                    RaisePropertyChanged(x => x.TypefilterIndex);
                    RemplirGroupe("Fournisseur");

                }
            }
            catch (Exception) { }
        }

        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            // With `mpgroupebynomchimique` on, products of `typeproduitid` 1 start hidden. Any
            // later `filterProduit` run assigns its own `FilterExpression` in place of this one.
            if (mydbinit.mpgroupebynomchimique)
            {
                FilterExpression = (m) => m.typeproduitid != 1;
            }
           
        }
        /// <summary>
        /// Opens an empty product editor in a new tab when the user has the "addproduit" right.
        /// Without it, the method returns silently.
        /// </summary>
        public override void New()
        {
            try
            {
                if (!(mydbinit.verifdroitbyname("addproduit"))) { return; }
                // Individual unit-of-work policy gives the editor its own data context rather than
                // this list's.
                ViewModelInitInfo lloadInfo = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The tab key is "produitViewNew" followed by the current long date string.
                String tol = "produitViewNew" + DateTime.Now.ToLongDateString();
                ProduitViewModel debitorViewModel = ProduitViewModel.Create(null, lloadInfo, tol, null, mydbinit.typeproduitid);
                // Linking the parent lets the editor reach this list view model.
                debitorViewModel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView() { DataContext = debitorViewModel }, "Nouveau Produit", tol, null));
            }
            catch (Exception exc) { DXMessageBox.Show(exc.Message); }
        }
        /// <summary>
        /// Opens the editor for an existing product, keyed by its id, when the user has the
        /// "updateproduit" right. A null entity does nothing.
        /// </summary>
        public override void Edit(produit projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    if (!(mydbinit.verifdroitbyname("updateproduit"))) { return; }

                    ViewModelInitInfo lloadInfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.produitid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // Tab key "Produit <id>" is the same on every call for a given product, and
                    // the tab is shown through `Showdetail` rather than `Adddetail`.
                    String tol = "Produit " + projectionEntity.produitid;
                    ProduitViewModel debitorViewModel = ProduitViewModel.Create(null, lloadInfo, tol, null, 1);
                    debitorViewModel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.produitView() { DataContext = debitorViewModel }, "Produit " + projectionEntity.produitlibelle, tol, null));
                }
            }
            catch (Exception exc) { DXMessageBox.Show(exc.Message); }
        }
        /// <summary>
        /// Deletes a product only when no nomenclature, routing sheet, trial nomenclature or sales
        /// or purchase document line refers to it. The checks run in order and the first match
        /// shows its message and stops. A null entity or a missing "deleteproduit" right leaves
        /// silently.
        /// </summary>
        public override void Delete(produit projectionEntity)
        {
            try
            {
                if (projectionEntity == null) { return; }
                if (!(mydbinit.verifdroitbyname("deleteproduit"))) { return; }
                // The usage checks read `mydbinit.mycontext`, not this view model's `mycontext`.
                if (mydbinit.mycontext.nomenclatures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclature");
                    return;
                }
                if (mydbinit.mycontext.nomenclaturedets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclature");
                    return;
                }
                if (mydbinit.mycontext.fichesuiveuses.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Fiche Suiveuse");
                    return;
                }
                if (mydbinit.mycontext.fichesuiveusedets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Fiche Suiveuse");
                    return;
                }
                if (mydbinit.mycontext.nomenclatureessais.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclatureessai");
                    return;
                }
                if (mydbinit.mycontext.nomenclatureessaidets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans DetNomenclatureessai");
                    return;
                }
                if (mydbinit.mycontext.detcdeviss.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Devis client");
                    return;
                }
                if (mydbinit.mycontext.detccs.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Commande Client");
                    return;
                }
                if (mydbinit.mycontext.detcbls.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans BL client");
                    return;
                }
                if (mydbinit.mycontext.detcfactures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Facture Client");
                    return;
                }
                if (mydbinit.mycontext.detfdeviss.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Devis achat");
                    return;
                }
                if (mydbinit.mycontext.detfcs.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Commande Achat");
                    return;
                }
                if (mydbinit.mycontext.detfbls.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans BL Achat");
                    return;
                }
                if (mydbinit.mycontext.detffactures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Facture Achat");
                    return;
                }
                // The user confirms only after every reference check has passed.
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // Removal uses a new context. EF Core's `Remove` begins tracking the detached
                // entity as Deleted, and `SaveChanges` issues the delete by its key.
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.produits.Remove(projectionEntity);
                        context.SaveChanges();
                    }
                    catch (Exception er)
                    {
                        // A save failure is shown here and does not skip the `Refresh` that
                        // follows.
                        DXMessageBox.Show(er.Message);
                    }
                }
                Refresh();
            }
            catch (Exception except)
            {
                DXMessageBox.Show(except.Message);
            }
        }
        /// <summary>
        /// Reloads the rows, then reloads the saved layouts while keeping the current `Myviewid`.
        /// Re-assigning it sends the layout refresh message once `loadgrid` has run.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
              
                int o = Myviewid;
                this._view = mydbinit.GetListMasterview(this.Classename, this.mycontext);

                RaisePropertyChanged(x => x.Lookupviews);
              
                Myviewid = o;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }
        /// <summary>
        /// Chooses the grouping dimension and fills `ProduitGroupe` with its members. Null or
        /// "Tous" turns grouping off and filters at once. Otherwise the first group is selected,
        /// which triggers filtering through `SelectedGroupe`.
        /// </summary>
        [Command]
        public void RemplirGroupe(Object obj)
        {
            try
            {
                if (obj == null) { TypeGroupe = "Tous"; } else { TypeGroupe = obj.ToString(); }
                // Combo items arrive as DevExpress `ComboBoxEditItem` objects whose `ToString`
                // adds a type prefix and a non-breaking space. Stripping it leaves labels such as
                // "Famille".
                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");
                if (obj == null || TypeGroupe == ("Tous"))
                {
                    IsGroup = false;
                    RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }
                else
                {
                    ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                    List<mygroupeproduit> groupes = null;
                    // Text that matches none of the cases leaves `groupes` null. Grouping is then
                    // on with an empty list, and `filterProduit` returns early because
                    // `SelectedGroupe` is null.
                    switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                    {
                        case "Famille":
                            groupes = mycontext.familles.Select(x => new mygroupeproduit() { id = x.familleid, libelle = x.famillelibelle }).ToList();
                            break;
                        case "Sous Famille":
                            groupes = mycontext.sousfamilles.Select(x => new mygroupeproduit() { id = x.sousfamilleid, libelle = x.sousfamillelibelle }).ToList();
                            break;
                        case "Categorie":
                            groupes = mycontext.categories.Select(x => new mygroupeproduit() { id = x.categoryid, libelle = x.categorylibelle }).ToList();
                            break;
                        case "Type Produit":
                            groupes = mycontext.typeproduits.Select(x => new mygroupeproduit() { id = x.typeproduitid, libelle = x.typeproduitlibelle }).ToList();
                            break;
                        case "Fournisseur":
                            // Supplier groups list only suppliers that appear on at least one
                            // product. The distinct-id query is used as a sub-query, not loaded
                            // into memory.
                            var distclt = mycontext.produits.Select(x => x.fournisseurid).Distinct();
                            if (distclt != null)
                            {
                                var clts = mycontext.fournisseurs.Where(x => distclt.Contains(x.fournisseurid));
                                groupes = clts.Select(x => new mygroupeproduit() { id = x.fournisseurid, libelle = x.nom }).ToList();
                            }
                            break;
                    }
                    if (groupes != null)
                    {
                        foreach (mygroupeproduit g in groupes) { ProduitGroupe.Add(g); }
                        // An extra "Vide" entry with id 0 is added. `filterProduit` maps it to
                        // products whose `fournisseurid` is null.
                        if (TypeGroupe == "Fournisseur") { ProduitGroupe.Add(new mygroupeproduit() { id = 0, libelle = "Vide" }); }
                    }
                    RaisePropertyChanged(x => x.ProduitGroupe);
                    IsGroup = true;
                    RaisePropertyChanged(x => x.IsGroup);

                    // The new list holds new objects, so the first one usually differs from the
                    // previous selection and its setter runs `Valider`. An empty list sets the
                    // selection to null without filtering.
                    SelectedGroupe = ProduitGroupe.FirstOrDefault();
                    RaisePropertyChanged(x => x.SelectedGroupe);
                }

            }
            catch (Exception exc) { DXMessageBox.Show(exc.Message); }
        }
        /// <summary>
        /// True while a group dimension other than "Tous" is active; `filterProduit` then refuses
        /// to run without a selected group.
        /// </summary>
        public Boolean IsGroup { get; set; }
        public Int32 TypefilterIndex { get; set; }
        ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();
        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;
                }
                catch (Exception) { }
                return null;
            }
            set { _produitGroupe = value; RaisePropertyChanged(x => x.ProduitGroupe); }
        }
        mygroupeproduit mySelectedGroupe;

        /// <summary>
        /// Setting a value that is `==` to the current one does nothing, so picking the same group
        /// again does not re-filter. A null value is stored without filtering.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get
            {
                return mySelectedGroupe;
            }
            set
            {
                if (mySelectedGroupe == value) return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null) { Valider(); }
                RaisePropertyChanged(x => x.SelectedGroupe);
            }
        }

        /// <summary>
        /// Current grouping label, shared by `RemplirGroupe` and `filterProduit`; it also keeps the
        /// multi-select list for the same dimension out of the filter.
        /// </summary>
        String TypeGroupe = "Tous";

        /// <summary>
        /// Clears all filter text and empties the four selection collections in place. Their
        /// setters ignore empty collections, so this is the way to clear them. Then `Valider` runs
        /// so the grid shows the unfiltered, still grouped rows.
        /// </summary>
        [Command]
        public void MyReset()
        {
            try
            {
                Tilefamille = "";
                Tilesousfamille = "";
                Tilecategory = "";
                Tilefournisseur = "";
                Tilefiltre = "";
                if (selectedcategory != null) { selectedcategory.Clear(); }
                if (selectedfamille != null) { selectedfamille.Clear(); }
                if (selectedsousfamille != null) { selectedsousfamille.Clear(); }
                if (selectedfournisseur != null) { selectedfournisseur.Clear(); }
                RaisePropertyChanged(x => x.Tilefamille);
                RaisePropertyChanged(x => x.Tilesousfamille);
                RaisePropertyChanged(x => x.Tilecategory);
                RaisePropertyChanged(x => x.Tilefournisseur);
                RaisePropertyChanged(x => x.Tilefiltre);
                Valider();
            }
            catch (Exception except)
            { }

        }

        /// <summary>
        /// Closes the filter popup, applies the combined filter, then builds the summary banner
        /// from the tile texts set by `filterProduit`.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                RaisePropertyChanged(x => x.ISOPEN);
                filterProduit();
                Tilefiltre = "Filtre     " + TileGroupe + "    " + Tilefamille + "         " + Tilesousfamille + "         " + Tilecategory + "         " + Tilefournisseur;
                RaisePropertyChanged(x => x.Tilefiltre);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
           

        }

        /// <summary>
        /// Selected families from the multi-select editor, held as plain objects and cast to
        /// `famille` in `filterProduit`.
        /// </summary>
        ObservableCollection<object> selectedfamille;
        public ObservableCollection<object> Selectedfamilles
        {
            get
            {
                return selectedfamille;
            }
            set
            {
                // A collection whose `mycalcul.Count` is 0 is ignored and the previous selection
                // is kept. The same rule holds for the three setters below.
                if (mycalcul.Count(value) == 0) { return; }
                selectedfamille = value;
                RaisePropertyChanged(x => x.Selectedfamilles);

            }
        }
        ObservableCollection<object> selectedsousfamille;
        public ObservableCollection<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamille;
            }
            set
            {
                if (mycalcul.Count(value) == 0) { return; }
                selectedsousfamille = value;
                RaisePropertyChanged(x => x.Selectedsousfamilles);

            }
        }
        ObservableCollection<object> selectedcategory;
        public ObservableCollection<object> Selectedcategorys
        {
            get
            {
                return selectedcategory;
            }
            set
            {
                if (mycalcul.Count(value) == 0) { return; }
                selectedcategory = value;
                RaisePropertyChanged(x => x.Selectedcategorys);

            }
        }
        ObservableCollection<object> selectedfournisseur;
        public ObservableCollection<object> Selectedfournisseurs
        {
            get
            {
                return selectedfournisseur;
            }
            set
            {
                if (mycalcul.Count(value) == 0) { return; }
                selectedfournisseur = value;
                RaisePropertyChanged(x => x.Selectedfournisseurs);

            }
        }


        /// <summary>
        /// Text pieces of the filter summary; `filterProduit` fills them and `Valider` joins them
        /// into `Tilefiltre`.
        /// </summary>
        public String TileGroupe { get; set; }
        public String Tilefamille { get; set; }
        public String Tilesousfamille { get; set; }
        public String Tilecategory { get; set; }
        public String Tilefournisseur { get; set; }
        public String Tilefiltre { get; set; }
        ObservableCollection<sousfamille> _lookupSousfamille;
        /// <summary>
        /// Subfamilies are loaded once from the context on first read and cached, and a load error
        /// gives null. `filterProduit` compares selection sizes against this list's count.
        /// </summary>
        public ObservableCollection<sousfamille> LookupSousfamilles
        {

            get
            {
                try
                {
                    if (_lookupSousfamille == null)
                    {
                        _lookupSousfamille = new ObservableCollection<sousfamille>(mycontext.sousfamilles);

                    }
                    return _lookupSousfamille;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _lookupSousfamille = value;
                RaisePropertyChanged(x => x.LookupSousfamilles);

            }
        }
        ObservableCollection<famille> _lookupfamille;
        /// <summary>
        /// Families cached on first read, like the subfamilies; used for the "all selected" check
        /// and for the family labels in the summary.
        /// </summary>
        public ObservableCollection<famille> Lookupfamilles
        {

            get
            {
                try
                {
                    if (_lookupfamille == null)
                    {
                        _lookupfamille = new ObservableCollection<famille>(mycontext.familles);

                    }
                    return _lookupfamille;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _lookupfamille = value;
                RaisePropertyChanged(x => x.Lookupfamilles);

            }
        }
        ObservableCollection<category> _lookupcategory;
        /// <summary>
        /// Categories cached on first read, like the lists above.
        /// </summary>
        public ObservableCollection<category> Lookupcategorys
        {

            get
            {
                try
                {
                    if (_lookupcategory == null)
                    {
                        _lookupcategory = new ObservableCollection<category>(mycontext.categories);

                    }
                    return _lookupcategory;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _lookupcategory = value;
                RaisePropertyChanged(x => x.Lookupcategorys);

            }
        }
        ObservableCollection<fournisseur> _lookupfournisseur;
        public ObservableCollection<fournisseur> Lookupfournisseurs
        {

            get
            {
                try
                {
                    return null;
                }
                catch (Exception) { }

                return null;
            }
            set
            {
                _lookupfournisseur = value;
                RaisePropertyChanged(x => x.Lookupfournisseurs);

            }
        }
        /// <summary>
        /// Builds `FilterExpression` from the selected group plus the multi-select lists. A
        /// dimension's list is ignored when it is the current grouping type, when nothing is
        /// selected, or when everything is selected.
        /// </summary>
        private void filterProduit()
        {
            try
            {
                // With grouping on and no group chosen, the method returns early and leaves the
                // previous filter in place.
                if (IsGroup)
                {
                    if (SelectedGroupe == null) { return; }
                }
                Boolean isfamille = true;
                Boolean issfamille = true;
                Boolean iscategory = true;
                Boolean isfournisseur = true;
                Expression<Func<produit, Boolean>> groupeexpression = null;
                Expression<Func<produit, Boolean>> filtreexpression = null;
                Expression<Func<produit, Boolean>> expression = null;
                List<Int32> distfamilleid = new List<Int32>();

                // Reads the backing field directly, and the `famille` cast assumes the editor
                // binds family entities. Selections made while grouping by "Famille" are skipped,
                // so the group alone decides the family.
                if (selectedfamille != null && TypeGroupe != "Famille")
                {
                    foreach (var f in selectedfamille)
                    {

                        distfamilleid.Add(((famille)f).familleid);
                    }
                }
                // Choosing every family is treated as no family filter. For example, 8 of 8
                // selected turns it off, while 3 of 8 turns it on.
                if (distfamilleid.Count == 0 || distfamilleid.Count == Lookupfamilles.Count)
                {
                    isfamille = false;
                }

                if (isfamille)
                {
                    Tilefamille = "Famille :";
                    // Summary lists the labels of the chosen families, such as "Famille : A B".
                    foreach (var fa in Lookupfamilles.Where(x => distfamilleid.Contains(x.familleid)))
                    {

                        Tilefamille = Tilefamille + " " + fa.famillelibelle;
                    }
                    RaisePropertyChanged(x => x.Tilefamille);
                }
                else
                {
                    Tilefamille = "";
                    RaisePropertyChanged(x => x.Tilefamille);
                }

                List<Int32> distsousfamilleid = new List<Int32>();
                if (Selectedsousfamilles != null && TypeGroupe != "Sous Famille")
                {
                    foreach (var f in Selectedsousfamilles)
                    {

                        distsousfamilleid.Add(((sousfamille)f).sousfamilleid);
                    }
                }
                // Same "none or all" rule as families, using the cached subfamily list.
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == LookupSousfamilles.Count)
                {
                    issfamille = false;
                }

                if (issfamille)
                {
                    Tilesousfamille = "Sous Famille :";
                    foreach (var fa in LookupSousfamilles.Where(x => distsousfamilleid.Contains(x.sousfamilleid)))
                    {
                        Tilesousfamille = Tilesousfamille + " " + fa.sousfamillelibelle;
                    }
                    RaisePropertyChanged(x => x.Tilesousfamille);
                }
                else
                {
                    Tilesousfamille = "";
                    RaisePropertyChanged(x => x.Tilesousfamille);
                }

                List<Int32> distcategoryid = new List<Int32>();
                if (selectedcategory != null && TypeGroupe != "Categorie")
                {
                    foreach (var f in selectedcategory)
                    {
                        distcategoryid.Add(((category)f).categoryid);
                    }
                }
                // Categories use a looser "all" rule. When only one category exists, selecting it
                // still filters. For example, 1 of 1 keeps the filter, while 4 of 4 drops it.
                if (distcategoryid.Count == 0 || (distcategoryid.Count == Lookupcategorys.Count && distcategoryid.Count != 1))
                {
                    iscategory = false;
                }
                if (iscategory)
                {
                    Tilecategory = "Catégorie :";
                    foreach (var fa in Lookupcategorys.Where(x => distcategoryid.Contains(x.categoryid)))
                    {
                        Tilecategory = Tilecategory + " " + fa.categorylibelle;
                    }
                    RaisePropertyChanged(x => x.Tilecategory);
                }
                else
                {
                    Tilecategory = "";
                    RaisePropertyChanged(x => x.Tilecategory);
                }

                List<Int64> distfournisseurid = new List<Int64>();
                if (Selectedfournisseurs != null && TypeGroupe != "Fournisseur")
                {
                    foreach (var f in Selectedfournisseurs)
                    {
                        distfournisseurid.Add(((fournisseur)f).fournisseurid);
                    }
                }
                // Suppliers follow the category rule; the count is only read when at least one
                // supplier is selected.
                if (distfournisseurid.Count == 0 || (distfournisseurid.Count == Lookupfournisseurs.Count && distfournisseurid.Count != 1))
                {
                    isfournisseur = false;
                }
                if (isfournisseur)
                {
                    Tilefournisseur = "Catégorie :";
                    foreach (var fa in Lookupfournisseurs.Where(x => distfournisseurid.Contains(x.fournisseurid)))
                    {
                        Tilefournisseur = Tilefournisseur + " " + fa.nom;
                    }
                    RaisePropertyChanged(x => x.Tilefournisseur);
                }
                else
                {
                    Tilefournisseur = "";
                    RaisePropertyChanged(x => x.Tilefournisseur);
                }

                // Each inactive dimension becomes `true`, so the expression always exists and only
                // the active dimensions narrow the rows. The booleans and id lists are captured by
                // the lambda.
                filtreexpression = m => ((issfamille == true) ? distsousfamilleid.Contains(m.sousfamilleid) : true) && ((isfamille == true) ? distfamilleid.Contains(m.familleid) : true) && ((iscategory == true) ? distcategoryid.Contains((Int32)m.categoryid) : true) && ((isfournisseur == true) ? distfournisseurid.Contains((Int64)m.fournisseurid) : true);

                TileGroupe = "";
                // The group condition compares with `SelectedGroupe.id` on the property each type
                // names, such as `familleid` for "Famille" or `typeproduitid` for "Type Produit".
                if (SelectedGroupe != null && TypeGroupe != "Tous")
                {
                    switch (TypeGroupe)
                    {
                        case "Famille":
                            groupeexpression = m => m.familleid == SelectedGroupe.id;
                            break;
                        case "Sous Famille":
                            groupeexpression = m => m.sousfamilleid == SelectedGroupe.id;
                            break;
                        case "Categorie":
                            groupeexpression = m => m.categoryid == SelectedGroupe.id;
                            break;
                        case "Type Produit":
                            groupeexpression = m => m.typeproduitid == SelectedGroupe.id;
                            break;
                        case "Fournisseur":
                            // Id 0 is the "Vide" entry added in `RemplirGroupe` and selects
                            // products with no supplier.
                            if (SelectedGroupe.id == 0)
                            {
                                groupeexpression = m => m.fournisseurid == null;

                            }
                            else { groupeexpression = m => m.fournisseurid == SelectedGroupe.id; }
                            break;
                    }
                    // Group part of the summary, such as "Fournisseur:Vide"; it stays empty when
                    // no group is active.
                    TileGroupe = TypeGroupe + ":" + SelectedGroupe.libelle;
                }


                // `filtreexpression` is always assigned by this point. The result is the filter
                // alone, or the group condition and the filter joined by `And`.
                if (filtreexpression != null && groupeexpression != null) { expression = And(groupeexpression, filtreexpression); } else if (filtreexpression != null) { expression = filtreexpression; } else if (groupeexpression != null) { expression = groupeexpression; }
                // Assigning this replaces any earlier filter, including the one set in
                // `OnInitializeInRuntime`.
                FilterExpression = expression;


            }
            catch (Exception exc) { DXMessageBox.Show(exc.Message); }
        }
        /// <summary>
        /// Called with the grid control once the view has loaded. It captures the grid only the
        /// first time and applies the saved layout for `Myviewid` under `Classename`.
        /// </summary>
        [Command]
        public virtual void loadgrid(Object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    if (this.grid_detail == null)
                    {
                        grid_detail = (GridControl)obj;
                        Affectcolumns(grid_detail, this.Myviewid, this.Classename);
                    }
                }
                // From here on, changing `Myviewid` sends the layout refresh message.
                _is_first = false;
            }
            catch (Exception exc)
            {
                DXMessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Prints a product report. With more than one selected row it prints the selection;
        /// otherwise it prints all rows visible in the grid.
        /// </summary>
        [Command]
        public void Print(String obj)
        {
            try
            {
                List<produit> pv = new List<produit>();
                if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                {
                    pv = (grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }
                else
                {
                    pv = (grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }
                ObservableCollection<produit> pe = new ObservableCollection<produit>(pv);
                MyMasterObjectSource myreport = new MyMasterObjectSource();
                myreport.produits = pe;
                // The argument picks the report: "0" for "Listearticle", "1" for "Listearticle2"
                // and "3" for "Listeprixgros". Any other value prints nothing.
                switch (obj)
                {
                    case "0":
                        mycalcul.ShowReport(myreport, "Listearticle");
                        break;
                    case "1":
                        mycalcul.ShowReport(myreport, "Listearticle2");
                        break;
                    case "3":
                        mycalcul.ShowReport(myreport, "Listeprixgros");
                        break;
                }

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
    }
}
