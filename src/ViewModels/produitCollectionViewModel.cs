/*
 * Lists products in a DevExpress grid and handles creating, editing, deleting, printing, importing
 * and exporting them to a scale file. Refresh fetches the list from a web API and puts it in
 * EntitiesObservable, while the delete checks, the lookups and the import read the database
 * through Entity Framework contexts. loadgrid must run first with the view's GridControl, because
 * it stores that control in grid_detail, which Refresh, exporterbalance and Print all read. New
 * and Edit open ProduitViewModel instances in tabs, and those view models point back here through
 * ParentViewModel. New, Edit and Delete return early unless mydbinit.verifdroitbyname accepts the
 * matching action name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model over produit entities keyed by long, built on ApiCollectionViewModel
    /// with the "api/produit" route.
    /// </summary>
    public class produitCollectionViewModel : ApiCollectionViewModel<produit, long>
    {
        /// <summary>
        /// Product type passed at creation; FilterAsyncSpecific sends it as the "typeProduitId"
        /// filter value.
        /// </summary>
        int Myinittypeprodid;
        /// <summary>
        /// Backing caches for the lookup properties below. Each stays null until its getter first
        /// loads it or a setter assigns it.
        /// </summary>
        private ObservableCollection<sousfamille> _lookupSousfamille;
        private ObservableCollection<famille> _lookupfamille;
        private ObservableCollection<category> _lookupcategory;
        private ObservableCollection<fournisseur> _lookupfournisseur;
        /// <summary>
        /// Factory to use instead of new, so that ViewModelSource builds the DevExpress POCO proxy
        /// that turns the [Command] methods into bindable commands. The constructor already stores
        /// inittypeprodid, so the assignment on the proxy only repeats that value.
        /// </summary>
        public static produitCollectionViewModel Create(int inittypeprodid = 0)
        {
            var mytmpthis = ViewModelSource.Create(() => new produitCollectionViewModel(inittypeprodid));
            mytmpthis.Myinittypeprodid = inittypeprodid;
            return mytmpthis;
        }

        /// <summary>
        /// Copied once from mydbinit.isbaseimport when the view model is built. Later changes to
        /// mydbinit are not picked up.
        /// </summary>
        public bool Isbaseimport { get; set; }
        /// <summary>
        /// The q =&gt; q projection keeps entities unchanged. FilterCommand is replaced with one
        /// that runs FilterAsyncSpecific.
        /// </summary>
        public produitCollectionViewModel(int inittypeprodid = 0) :
            base("api/produit", q => q)
        {
            Myinittypeprodid = inittypeprodid;
            Classename = "produitCollectionView";
            Isbaseimport = mydbinit.isbaseimport;
            FilterCommand = new AsyncCommand<object>(obj => FilterAsyncSpecific(obj));

        }

        
        /// <summary>
        /// Opens an empty product form in a new detail tab. It passes the current
        /// mydbinit.typeproduitid so the form starts with that type.
        /// </summary>
        [Command]
        protected override async Task New()
        {
            try
            {
                if (!mydbinit.verifdroitbyname("addproduit")) return;
                var tmp = new ViewModelInitInfo();
                // The view model reuses an existing unit of work or creates one, and is not a
                // shared tree root. No primary key is set, so the form starts with no product.
                tmp.UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseExistingOrCreateNew;
                tmp.UnitOfWorkFactory = null;
                tmp.IsSharedTreeRoot = false;
                // Tab key built from a fixed prefix and today's long date string. All new-product
                // tabs opened on the same day therefore get the same key.
                var tempname = "produitViewNew" + DateTime.Now.ToLongDateString();
               
                var mymodel = ProduitViewModel.Create(null, tmp, tempname, null, mydbinit.typeproduitid);

                // Links the form back to this list so it can reach the collection view model.
                mymodel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = mymodel }, "Nouveau Produit", tempname));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens an existing product in a detail tab. A null row does nothing.
        /// </summary>
        [Command]
        public override async Task Edit(produit projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    if (!mydbinit.verifdroitbyname("updateproduit")) return;
                    var tmp = new ViewModelInitInfo();
                    tmp.UnitOfWorkPolicy = UnitOfWorkPolicy.ReuseExistingOrCreateNew;
                    
                    // PrimaryKey tells ProduitViewModel which product to load.
                    tmp.PrimaryKey = projectionEntity.produitid;
                    tmp.UnitOfWorkFactory = null;
                    tmp.IsSharedTreeRoot = false;
                    string tempname;
                    // The key "Produit " plus the id is the same each time for the same product:
                    // product 42 always gets "Produit 42". The visible header shows the label
                    // instead. The last argument is a fixed 1 here, where New passes
                    // mydbinit.typeproduitid.
                    var mymodel = ProduitViewModel.Create(null, tmp, tempname = "Produit " + projectionEntity.produitid, null, 1);
                    mymodel.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new produitView(0) { DataContext = mymodel }, "Produit " + projectionEntity.produitlibelle, tempname));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Deletes a product only if no document row refers to it. Fourteen tables are checked in
        /// turn, and the first one that holds a row with this produitid shows its message and stops
        /// the delete.
        /// </summary>
        [Command]
        protected override async Task Delete(produit projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;
                if (!mydbinit.verifdroitbyname("deleteproduit")) return;
                // Each check fetches only the first matching row through mydbinit.mycontext. It
                // only needs to know whether any row exists.
                var tmpnomeclature = mydbinit.mycontext.nomenclatures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpnomeclature != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclature");
                    return;
                }
                var tmpnomeclaturedet = mydbinit.mycontext.nomenclaturedets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpnomeclaturedet != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclature");
                    return;
                }
                var tmpfichesuiveuse = mydbinit.mycontext.fichesuiveuses.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpfichesuiveuse != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Fiche Suiveuse");
                    return;
                }
                var tmpfichesuiveusedet = mydbinit.mycontext.fichesuiveusedets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpfichesuiveusedet != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Fiche Suiveuse");
                    return;
                }

                var tmpnomenclatureessai = mydbinit.mycontext.nomenclatureessais.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpnomenclatureessai != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Nomenclatureessai");
                    return;
                }
                var tmpnomenclatureessaidet = mydbinit.mycontext.nomenclatureessaidets.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpnomenclatureessaidet != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans DetNomenclatureessai");
                    return;
                }
                var tmpdetcdevis = mydbinit.mycontext.detcdeviss.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetcdevis != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Devis client");
                    return;
                }
                var tmpdetcc = mydbinit.mycontext.detccs.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetcc != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Commande Client");
                    return;
                }
                var tmpdetcbl = mydbinit.mycontext.detcbls.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetcbl != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans BL client");
                    return;
                }
                var tmpdetcfacture = mydbinit.mycontext.detcfactures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetcfacture != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Facture Client");
                    return;
                }
                var tmpdetfdevis = mydbinit.mycontext.detfdeviss.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetfdevis != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Devis achat");
                    return;
                }
                var tmpdetfc = mydbinit.mycontext.detfcs.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetfc != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Commande Achat");
                    return;
                }
                var tmpdetfbl = mydbinit.mycontext.detfbls.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetfbl != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans BL Achat");
                    return;
                }
                var tmpdetffacture = mydbinit.mycontext.detffactures.Where(x => x.produitid == projectionEntity.produitid).FirstOrDefault();
                if (tmpdetffacture != null)
                {
                    DXMessageBox.Show("Suppression Impossible Produit utilisé dans Facture Achat");
                    return;
                }
                // Confirmation is asked only after every check has passed. Answering No leaves
                // everything unchanged.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // A fresh departmentContext is used for the delete. Remove attaches the grid's
                // untracked entity and marks it Deleted, and SaveChanges issues the delete.
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        ctx.produits.Remove(projectionEntity);
                        ctx.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                Refresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public bool IsGroup { get; set; }

        public override async Task LoadAsync()
        {
            
        }
        /// <summary>
        /// Reloads the whole product list from the web API. Because it is async void, callers such
        /// as loadgrid and Delete go on before the data arrives.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                MainResponseModel mymodel = new MainResponseModel();

                HttpResponseMessage response;

                List<produit> myprd = null;

              
                // An empty filterproduit is serialized and sent as the request body, so the
                // request carries no filter values.
                var filter = JsonConvert.SerializeObject(new filterproduit());

                using (var client = new HttpClient())
                {
                    string temp = mydbinit.UrlwebApi + "/api/produit/Getcollectionproduit";

                  

                    // The collection endpoint is called with PUT and a JSON body, not GET.
                    response = await client.PutAsync(temp, new StringContent(filter, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {

                        // The API wraps its data in a MainResponseModel whose Content holds the
                        // product list. That Content is turned back into text and deserialized a
                        // second time. A null result gives an empty collection.
                        myprd = JsonConvert.DeserializeObject<List<produit>>(JsonConvert.DeserializeObject<MainResponseModel>(await response.Content.ReadAsStringAsync()).Content.ToString());

                        EntitiesObservable = new ObservableCollection<produit>(myprd ?? Enumerable.Empty<produit>());

                        // Notifies "Entities" rather than EntitiesObservable, so bindings to
                        // Entities read the new collection.
                        RaisePropertyChanged("Entities");

                       
                    }
                    else
                    {
                        // Any status other than 200 empties the list instead of keeping the old
                        // rows.
                        EntitiesObservable = new ObservableCollection<produit>();
                        RaisePropertyChanged("Entities");

                    }

                }
                // The grid is rebound to the new collection once loadgrid has stored it.
                if (grid_detail != null) grid_detail.ItemsSource = Entities;
            }
            catch (Exception ex)
            {
            }
        }
       
        bool _is_first = true;
        /// <summary>
        /// Called by the view with its GridControl. Only the first non-null grid is stored; later
        /// calls keep the existing grid and do not reload.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                #region sorting
                MyfirstSorting = true;
                #endregion

                if (obj != null && grid_detail == null)
                {
                    grid_detail = (GridControl)obj;
                    Refresh();
                    // Runs right after starting Refresh, so column settings are applied while the
                    // data is still loading.
                    Affectcolumns(grid_detail, Classename);

                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Subfamilies for grid lookups, read once from mycontext and then cached. If the read
        /// throws, the getter returns null and the cache stays empty, so the next read tries again.
        /// </summary>
        public ObservableCollection<sousfamille> LookupSousfamilles
        {
            get
            {
                try
                {
                    if (this._lookupSousfamille == null)
                    {
                        this._lookupSousfamille = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    }

                    return this._lookupSousfamille;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            // Assigning a collection replaces the cache and raises the change notification, so the
            // grid editors reload it.
            set
            {
                this._lookupSousfamille = value;
                this.RaisePropertyChanged(x => x.LookupSousfamilles);
            }
        }

        /// <summary>
        /// Families, loaded lazily and cached the same way as LookupSousfamilles.
        /// </summary>
        public ObservableCollection<famille> Lookupfamilles
        {
            get
            {
                try
                {
                    if (this._lookupfamille == null)
                    {
                        this._lookupfamille = new ObservableCollection<famille>(mycontext.familles);
                    }

                    return this._lookupfamille;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                this._lookupfamille = value;
                this.RaisePropertyChanged(x => x.Lookupfamilles);
            }
        }
        /// <summary>
        /// Categories, loaded lazily and cached the same way as LookupSousfamilles.
        /// </summary>
        public ObservableCollection<category> Lookupcategorys
        {
            get
            {
                try
                {
                    if (this._lookupcategory == null)
                    {
                        this._lookupcategory = new ObservableCollection<category>(mycontext.categories);
                    }

                    return this._lookupcategory;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                this._lookupcategory = value;
                this.RaisePropertyChanged(x => x.Lookupcategorys);
            }
        }
      
        public ObservableCollection<fournisseur> Lookupfournisseurs
        {
            get
            {
                try
                {
                    return null;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                this._lookupfournisseur = value;
                this.RaisePropertyChanged(x => x.Lookupfournisseurs);
            }
        }

        /// <summary>
        /// Families the user has selected. FilterAsyncSpecific joins their ids with commas: ids 3
        /// and 7 give "3,7".
        /// </summary>
        public ObservableCollection<famille> Selectedfamilles { get; set; } = new ObservableCollection<famille>();

        /// <summary>
        /// Builds the filter pairs of family ids and product type, and drops pairs whose value is
        /// empty. With no family selected, only "typeProduitId" remains.
        /// </summary>
        public async Task FilterAsyncSpecific(object obj)
        {
            if (new Dictionary<string, string>
            {
                { "familleIds", string.Join(",", Selectedfamilles.Select(f => f.familleid)) },
                { "typeProduitId", Myinittypeprodid.ToString() },

            }.Where(kv => !string.IsNullOrEmpty(kv.Value)) == null) return;

        }
        public bool Isbalance { get; set; }

        /// <summary>
        /// Copies products from the source context, departmentContext(true), into the default
        /// context, departmentContext(). Only products with an id above the highest produitid in
        /// mycontext are copied.
        /// </summary>
        [Command]
        public void importerprod()
        {
            ProgressDialog mypreoc = null;
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous importer les articles non trouvés ?", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                mypreoc = new ProgressDialog();
                // Source of the import. Products are written through newctx.
                var ctx = new departmentContext(true);
                // If mycontext has no products at all, lastid is null and nothing is imported.
                var lastid = mycontext.produits.AsNoTracking().OrderByDescending(x => x.produitid).FirstOrDefault();
                if (lastid != null)
                {
                    var att = 0;
                    // With a highest local id of 120, only source products 121 and above are read.
                    var lastprod = ctx.produits.AsNoTracking().Where(x => x.produitid > lastid.produitid);
                    if (lastprod != null && lastprod.Any())
                    {
                        var newctx = new departmentContext();
                        mypreoc.SetProgressProprity(1, mycalcul.Count(lastprod) * 100, false);
                        mypreoc.Show();
                        foreach (var produitorigine in lastprod)
                        {


                            att++;
                            mypreoc.UpdateProgress(att);
                            if (produitorigine != null)
                            {
                                // Adds the product's family from the source before the product
                                // itself, when the target does not have it yet. It is saved with
                                // the product, so the product's familleid has a row to point to.
                                if (newctx.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                {
                                    var familleorigine = ctx.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                    if (familleorigine != null)
                                    {
                                        newctx.familles.Add(familleorigine);
                                    }

                                }
                                // Does the same for the subfamily.
                                if (newctx.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                {
                                    var sousfamilleorigine = ctx.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                    if (sousfamilleorigine != null)
                                    {
                                        newctx.sousfamilles.Add(sousfamilleorigine);
                                    }

                                }

                                // Builds a new entity field by field, keeping the source produitid
                                // so the ids match in both databases. Fields not listed keep their
                                // default values.
                                var prr = new produit();

                                prr.produitid = produitorigine.produitid;
                                prr.produitcode = produitorigine.produitcode;
                                prr.produitlibelle = produitorigine.produitlibelle;
                                prr.produitlibellecourt = produitorigine.produitlibellecourt;
                                prr.typeproduitid = produitorigine.typeproduitid;
                                prr.familleid = produitorigine.familleid;
                                prr.sousfamilleid = produitorigine.sousfamilleid;
                                prr.reference = produitorigine.reference;
                                prr.uniteid = produitorigine.uniteid;
                                prr.ht_achat = produitorigine.ht_achat;
                                prr.ttc_achat = produitorigine.ttc_achat;
                                prr.ht_vente = produitorigine.ht_vente;
                                prr.ht_vente2 = produitorigine.ht_vente2;
                                prr.ttc_vente = produitorigine.ttc_vente;
                                prr.ttc_vente2 = produitorigine.ttc_vente2;
                                prr.fodecachat = produitorigine.fodecachat;
                                prr.dcachat = produitorigine.dcachat;
                                prr.fodecvente = produitorigine.fodecvente;
                                prr.dcvente = produitorigine.dcvente;
                                prr.tvaachat = produitorigine.tvaachat;
                                prr.tvavente = produitorigine.tvavente;
                                prr.taxefamilleid = produitorigine.taxefamilleid;
                                prr.barcode2 = produitorigine.barcode2;

                                //insertion

                                newctx.produits.Add(prr);
                                // Saves after each product, so an error partway through leaves the
                                // earlier products already stored. The catch then closes the
                                // progress dialog.
                                newctx.SaveChanges();

                            }



                        }
                        mypreoc.Close();
                    }

                }



            }
            catch (Exception ex)
            {
                if (mypreoc != null) mypreoc.Close();
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Writes the products with typeproduitid 5 to articles.txt in the folder
        /// mydbinit.cheminbalance, one comma-separated line each. A null path returns without a
        /// message; an empty path or a missing folder shows one.
        /// </summary>
        [Command]
        public void exporterbalance()
        {
            StreamReader sr = null;
            if (mydbinit.cheminbalance == null) return;
            string pathbal = mydbinit.cheminbalance;

            if (string.IsNullOrEmpty(pathbal))
            {
                DXMessageBox.Show("Vérifier votre chemin");
                return;
            }
            try
            {
                // Reads the grid's current default view, so only the rows the grid shows are
                // exported, filtered to type 5.
                var collectiontoexport = CollectionViewSource.GetDefaultView(grid_detail.ItemsSource).Cast<produit>().Select(x => x).Where(x => x.typeproduitid == 5).ToList();

                if (!Directory.Exists(pathbal))
                {
                    DXMessageBox.Show("Vérifier votre chemin");
                    return;
                }
                string docPath = Path.Combine(pathbal, "articles.txt");

                // Any previous articles.txt is deleted, so each export starts a new file.
                if (File.Exists(docPath)) File.Delete(docPath);

                using (FileStream fs = System.IO.File.Create(docPath))
                {

                    foreach (var result in collectiontoexport)
                    {
                        string myfinalname;
                        // Labels longer than 20 characters are cut: a 25-character label keeps its
                        // first 20.
                        if (result.produitlibelle.Length > 20)
                        {
                            myfinalname = result.produitlibelle.Substring(0, 20);
                        }
                        else
                        {
                            myfinalname = result.produitlibelle;
                        }

                        // The weight flag is 1 when ispesable is set and 2 otherwise.
                        int poidsvar = 2;
                        if (result.ispesable) poidsvar =1;


                        byte[] info;
                        // The two formats differ only in the extra mydbinit.Formatticketbalance
                        // field before dlcbalance. codebalance is written as given and then parsed
                        // as an int, so "0042" writes "0042,42". A non-numeric code throws, the
                        // catch shows the message, and the lines already written stay in the file.
                        if (mydbinit.Exporter_Formatticketbalance)
                        {
                            // The price is formatted with three decimals and the period is
                            // removed. Under a culture with a period separator, 12.5 becomes
                            // "12.500" and then "12500".
                            info = new UTF8Encoding(true).GetBytes(result.codebalance + "," + int.Parse(result.codebalance) + "," + myfinalname + "," + Convert.ToDecimal(result.ttc_vente).ToString("0.000").Replace(".", "") + "," + poidsvar + "," + mydbinit.Formatticketbalance + "," + result.dlcbalance);
                        }
                        else
                        {
                            info = new UTF8Encoding(true).GetBytes(result.codebalance + "," + int.Parse(result.codebalance) + "," + myfinalname + "," + Convert.ToDecimal(result.ttc_vente).ToString("0.000").Replace(".", "") + "," + poidsvar + "," + result.dlcbalance);

                        }
                        // new UTF8Encoding(true) does not add a preamble through GetBytes, so each
                        // line holds only the encoded text. The line break is encoded separately
                        // with Encoding.Default.
                        fs.Write(info, 0, info.Length);
                        byte[] newline = Encoding.Default.GetBytes(Environment.NewLine);
                        fs.Write(newline, 0, newline.Length);


                    }
                }
                // Reads the finished file back and echoes each line to the console.
                using (sr = File.OpenText(docPath))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        Console.WriteLine(s);
                    }
                }
                sr.Close();
                DXMessageBox.Show("Export Termier");
            }
            catch (Exception ex)
            {
                if (sr != null) sr.Close();
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns a new ObservableCollection that holds the same product objects as Entities. Any
        /// exception gives null.
        /// </summary>
        public ObservableCollection<produit> getcollection()
        {
            try
            {
                return new ObservableCollection<produit>(Entities);
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Prints a product list report chosen by obj: "0" uses Listearticle, "1" uses
        /// Listearticle2 and "3" uses Listeprixgros. Any other value builds the list but prints
        /// nothing.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                List<produit> FinalList = new List<produit>();
                // Selected rows are printed only when more than one is selected. With one or none
                // selected, all visible rows are printed.
                if (grid_detail.SelectedItems != null && grid_detail.SelectedItems.Count > 1)
                {
                    FinalList = (grid_detail.SelectedItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }
                else
                {
                    
                    FinalList = (grid_detail.VisibleItems as ObservableCollection<object>).Select(x => x as produit).ToList();
                }

                ObservableCollection<produit> tmpcollect = new ObservableCollection<produit>(FinalList);
                // The report data source receives the rows through its produits collection.
                MyMasterObjectSource mytmp = new MyMasterObjectSource();
                mytmp.produits = tmpcollect;
                switch (obj)
                {
                    case "0": mycalcul.ShowReport(mytmp, "Listearticle"); break;

                    case "1": mycalcul.ShowReport(mytmp, "Listearticle2"); break;

                    case "3": mycalcul.ShowReport(mytmp, "Listeprixgros"); break;
                    default:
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
