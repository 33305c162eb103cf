/*
 * Lists produit records, which the base collection class loads through produit.GetProduitInfo, and
 * narrows them with one expression assigned to FilterExpression. That expression combines a single
 * group choice (ProduitGroupe/SelectedGroupe) with multi-selections of familles, sous-familles,
 * categories and fournisseurs. RemplirGroupe fills the group list and selects its first entry,
 * whose setter calls Valider, which runs filterProduit; MyReset also ends in Valider. loadgrid
 * must receive the grid control before exporterbalance, Print or OnEntitiesAssigned can use
 * grid_detail. Other commands open product detail tabs, guard deletion against every dependent
 * table, copy newer products between two departmentContext instances, and write a comma-separated
 * text file for a scale.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;

    namespace Galvalia.ViewModels
    {
    /// <summary>
    /// Generic arguments: entity produit, key long, unit of work IdepartmentContextUnitOfWork.
    /// </summary>
    public class produitmpCollectionViewModel : CollectionViewModel<produit, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Type id received at construction; New forwards it to ProduitViewModel.Create, while Edit
        /// always passes 1.
        /// </summary>
        int Myinittypeprodid;

        /// <summary>
        /// Goes through ViewModelSource.Create so the POCO runtime subclass exposes the [Command]
        /// methods as commands; construct through this rather than with new.
        /// </summary>
        public static produitmpCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, int inittypeprodid = 0)
        {
            return ViewModelSource.Create(() => new produitmpCollectionViewModel(unitOfWorkFactory, inittypeprodid));
        }

        public produitmpCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, int inittypeprodid = 0)
       : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.produits, query => produit.GetProduitInfo(query,false, inittypeprodid))
        {
            Myinittypeprodid = inittypeprodid;
            // Classename is the key used later by Affectcolumns in loadgrid; Refresh and
            // Lookupviews load their masterview list under the same literal.
            Classename = "produitCollectionView";
            Classename2 = "produitmpCollectionView";
            this.RaisePropertyChanged(x => x.Classename);
            // Picks the starting column layout: first view flagged isdefault, else first flagged
            // standard, else Myviewid stays 0. Field initializers have already set _is_first to
            // true, so these assignments raise PropertyChanged but send no Myviewrefrech message.
            masterview gg = Lookupviews?.Where(x => x.isdefault == true).FirstOrDefault();
                    if (gg != null)
                    {
                        Myviewid = gg.masterviewid;
                    }
                    else
                    {
                        masterview ff = Lookupviews?.Where(x => x.standard == true).FirstOrDefault();
                        if (ff != null)
                        {
                            Myviewid = ff.masterviewid;
                            this.RaisePropertyChanged(x => x.Myviewid);
                        }
                    }

            // Copied once here; later changes in mydbinit are not reflected.
            Isbalance = mydbinit.Isbalance;

            
        }

        public bool Isbalance { get; set; }

        public ICommand FilterCommand
        {
            get;
            set;
        }

        /// <summary>
        /// True until loadgrid runs; while true, Myviewid changes do not broadcast Myviewrefrech.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Gates both the column-layout reload in Refresh and the message in the Myviewid setter.
        /// </summary>
        bool refrechcolumns = true;
        /// <summary>
        /// Current grouping kind, matched as text in RemplirGroupe and filterProduit; "Tous" means
        /// no grouping, and OnLoaded switches it to "Fournisseur".
        /// </summary>
        string TypeGroupe = "Tous";
        /// <summary>
        /// After a Yes confirmation, copies every produit from departmentContext(true) whose id
        /// exceeds the highest id in mycontext into a fresh departmentContext, bringing its famille
        /// and sousfamille along when the target lacks them. Example: if mycontext tops out at 120
        /// and the source holds 118 to 125, rows 121 to 125 are inserted with their own ids. If
        /// mycontext has no produit at all, lastid is null and nothing is imported.
        /// </summary>
        [Command]
        public void importerprod()
        {
            ProgressDialog pd1 = null;
            try
            {
                System.Windows.MessageBoxResult res = DXMessageBox.Show("Confirmation", "Voulez vous importer les articles non trouvés ?", System.Windows.MessageBoxButton.YesNo);
                if (res == System.Windows.MessageBoxResult.No) return;

                pd1 = new ProgressDialog();
                

                departmentContext MyGestioncommercial = new departmentContext(true);
                // The boundary comes from mycontext, not from the source context queried on the
                // next lines.
                produit lastid = mycontext.produits.AsNoTracking().OrderByDescending(x => x.produitid).FirstOrDefault();
                if (lastid != null)
                {
                    int Cpt = 0;
                    // Deferred query: Any, mycalcul.Count and the foreach each run it against the
                    // source context again.
                    IQueryable<produit> liste = MyGestioncommercial.produits.AsNoTracking().Where(x => x.produitid > lastid.produitid);
                    if (liste != null && liste.Any())
                    {
                        // Target context that receives the inserts; it stays open for the whole
                        // loop.
                        departmentContext NewGestiondata = new departmentContext();



                        pd1.SetProgressProprity(1, mycalcul.Count(liste) * 100, false);
                        pd1.Show();

                        foreach (var item in liste)
                        {
                            produit Origine = item;
                            Cpt++;
                            // Progress advances by one per product, using the running count Cpt.
                            pd1.UpdateProgress(Cpt);


                            if (Origine != null)
                            {
                                // Missing parent rows are added to the same context as the
                                // product, so the next SaveChanges writes the famille and
                                // sousfamille together with the row that references them.
                                if (NewGestiondata.familles.Where(x => x.familleid == Origine.familleid).FirstOrDefault() == null)
                                {
                                    famille f = MyGestioncommercial.familles.Where(x => x.familleid == Origine.familleid).FirstOrDefault();
                                    if (f != null)
                                    {
                                        NewGestiondata.familles.Add(f);
                                    }
                                }
                                if (NewGestiondata.sousfamilles.Where(x => x.sousfamilleid == Origine.sousfamilleid).FirstOrDefault() == null)
                                {
                                    sousfamille sf = MyGestioncommercial.sousfamilles.Where(x => x.sousfamilleid == Origine.sousfamilleid).FirstOrDefault();
                                    if (sf != null)
                                    {
                                        NewGestiondata.sousfamilles.Add(sf);
                                    }
                                }
                                // A new object with only the listed fields is inserted, so any
                                // other produit fields (for example categoryid, fournisseurid,
                                // codebalance, ispesable, dlcbalance) get their defaults in the
                                // target.
                                NewGestiondata.produits.Add(new produit
                                {
                                    
                                    produitid = Origine.produitid,
                                    produitcode = Origine.produitcode,
                                    produitlibelle = Origine.produitlibelle,
                                    produitlibellecourt = Origine.produitlibellecourt,
                                    typeproduitid = Origine.typeproduitid,
                                    familleid = Origine.familleid,
                                    sousfamilleid = Origine.sousfamilleid,
                                    reference = Origine.reference,
                                    uniteid = Origine.uniteid,
                                    ht_achat = Origine.ht_achat,
                                    ttc_achat = Origine.ttc_achat,
                                    ht_vente = Origine.ht_vente,
                                    ht_vente2 = Origine.ht_vente2,
                                    ttc_vente = Origine.ttc_vente,
                                    ttc_vente2 = Origine.ttc_vente2,
                                    fodecachat = Origine.fodecachat,
                                    dcachat = Origine.dcachat,
                                    fodecvente = Origine.fodecvente,
                                    dcvente = Origine.dcvente,
                                    tvaachat = Origine.tvaachat,
                                    tvavente = Origine.tvavente,
                                    taxefamilleid = Origine.taxefamilleid,
                                    barcode2 = Origine.barcode2,
                                    
                                });
                                // Saves per product, so if one insert throws, the products already
                                // saved stay saved and the catch closes the dialog and shows the
                                // message.
                                NewGestiondata.SaveChanges();
                            }
                        }
                        // Reached only when the source returned rows; otherwise the dialog was
                        // never shown.
                        pd1.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                if (pd1 != null) pd1.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes articles.txt in mydbinit.cheminbalance, one line per product of type 5 taken from
        /// the grid's current view. Fields per line are codebalance, codebalance as an integer, a
        /// label of up to 20 characters, the price without its decimal point, 1 for ispesable or
        /// else 2, Formatticketbalance when Exporter_Formatticketbalance is set, then dlcbalance.
        /// </summary>
        [Command]
        public void exporterbalance()
        {
            // Declared outside the try so the catch can close it.
            System.IO.StreamReader objReader = null;
            // A null path returns silently, while an empty string gets a message.
            if (mydbinit.cheminbalance == null) return;
            string sFilePath = mydbinit.cheminbalance;
            if (string.IsNullOrEmpty(sFilePath))
            {
                DXMessageBox.Show("Vérifier votre chemin");
                return;
            }
            try
            {
                // Reads grid_detail's default collection view, so only rows the grid currently
                // holds count; before loadgrid has set grid_detail this throws and the catch shows
                // the message.
                List<produit> liste = System.Windows.Data.CollectionViewSource.GetDefaultView(grid_detail.ItemsSource).Cast<produit>().Select(x => x).Where(x => x.typeproduitid == 5).ToList();
                if (!System.IO.Directory.Exists(sFilePath))
                {
                    DXMessageBox.Show("Vérifier votre chemin");
                }
                String sNomfichier = System.IO.Path.Combine(sFilePath, "articles.txt");
                // Deleting first makes every export a full rewrite rather than an append.
                if (System.IO.File.Exists(sNomfichier)) System.IO.File.Delete(sNomfichier);
                using (System.IO.FileStream fs = System.IO.File.Create(sNomfichier))
                {
                    foreach (var item in liste)
                    {
                        String Libelle = item.produitlibelle;
                        // Trims long labels, e.g. a 26-character libelle keeps only its first 20
                        // characters.
                        if (item.produitlibelle.Length > 20)
                        {
                            Libelle = item.produitlibelle.Substring(0, 20);
                        }
                        int typeproduit = 2;
                        if (item.ispesable)
                        {
                            typeproduit = 1;
                        }
                        else
                        {
                            typeproduit = 2;
                        }
                        byte[] cArticle = null;

                        if (mydbinit.Exporter_Formatticketbalance)
                        {
                            // int.Parse drops leading zeros, so codebalance "00042" yields
                            // "00042,42,..."; a non-numeric or null codebalance throws and stops
                            // the export midway. Price 12.5 formats as "12.500" and becomes
                            // "12500". Encoding.GetBytes does not emit the UTF-8 preamble, so no
                            // byte-order mark is written.
                            cArticle = new UTF8Encoding(true).GetBytes(item.codebalance + "," + int.Parse(item.codebalance).ToString() + "," +
                               Libelle + "," +
                               Convert.ToDecimal(item.ttc_vente).ToString("0.000").Replace(".", "") + "," +
                               typeproduit.ToString() + "," + mydbinit.Formatticketbalance.ToString() +","+item.dlcbalance);

                        }
                        else
                        {
                            cArticle = new UTF8Encoding(true).GetBytes(item.codebalance + "," + int.Parse(item.codebalance).ToString() + "," +
                           Libelle + "," +
                           Convert.ToDecimal(item.ttc_vente).ToString("0.000").Replace(".", "") + "," +
                           typeproduit.ToString()+","+item.dlcbalance);
                        }
                        fs.Write(cArticle, 0, cArticle.Length);
                        // Each record ends with Environment.NewLine, encoded with Encoding.Default
                        // rather than UTF-8.
                        byte[] newline = Encoding.Default.GetBytes(Environment.NewLine);
                        fs.Write(newline, 0, newline.Length);
                    }
                }
                // Reads the finished file back and echoes each line to the console.
                using (objReader = System.IO.File.OpenText(sNomfichier))
                {
                    string line = "";
                    while ((line = objReader.ReadLine()) != null)
                    {
                        System.Console.WriteLine(line);
                    }
                }
                objReader.Close();
                DXMessageBox.Show("Export Termier");
            }
            catch (Exception ex)
            {
                if (objReader != null) objReader.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exposes the base Entities collection; any exception while reading it yields null.
        /// </summary>
        public ObservableCollection<produit> getcollection()
        {
            try
            {
                return Entities;
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Rebinds the grid to the freshly assigned Entities once loadgrid has captured the grid;
        /// before that, only the base logic runs, and errors are swallowed.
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
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Makes the first-load setup in OnLoaded run only once per instance.
        /// </summary>
        bool _isloaded;
        public override void OnLoaded()
        {
            try
            {
                base.OnLoaded();
                if (!_isloaded)
                {
                    _isloaded = true;

                    // Starting by supplier fills ProduitGroupe with suppliers and, through the
                    // SelectedGroupe setter, filters to the first one.
                    TypeGroupe = "Fournisseur";
                    this.RaisePropertyChanged(x => x.TypefilterIndex);
                    RemplirGroupe("Fournisseur");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// With mpgroupebynomchimique set, the list starts limited to typeproduitid 1;
        /// filterProduit assigns FilterExpression outright, so this lasts only until the first
        /// Valider.
        /// </summary>
        protected override void OnInitializeInRuntime()
        {
            base.OnInitializeInRuntime();
            if (mydbinit.mpgroupebynomchimique)
            {
                FilterExpression = m => m.typeproduitid == 1;
            }
        }
        /// <summary>
        /// Opens an empty product detail in a new tab; the detail gets its own unit of work
        /// (Individual policy, no primary key) and ParentViewModel points back to this list.
        /// </summary>
        public override void New()
        {
            try
            {
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo detailInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The document name includes today's long date, so it differs from day to day but
                // repeats within the same day.
                string docname = "produitmpViewNew" + DateTime.Now.ToLongDateString();
                var viewmodel = ProduitViewModel.Create(null, detailInfo, docname, null, Myinittypeprodid,true);
                viewmodel.ParentViewModel = this;
                TabItem curent = new TabItem(new Galvalia.Views.produitmpView(0, null) { DataContext = viewmodel }, "Nouveau MP", docname, null);
                DevAVDbViewModel.DefaultMenu.Adddetail(curent);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens an existing product by primary key in its own unit of work; the document name "mp
        /// {id}" is built from the key, and Showdetail is used instead of Adddetail.
        /// </summary>
        public override void Edit(produit projectionEntity)
        {
            try
            {
                if (projectionEntity != null)
                {
                    DevExpress.Mvvm.ViewModel.ViewModelInitInfo detailInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.produitid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    string docname = string.Format("mp {0}", projectionEntity.produitid);
                    
                    // Type id is passed as 1 here regardless of Myinittypeprodid.
                    var viewmodel = ProduitViewModel.Create(null, detailInfo, docname, null, 1,true);
                    TabItem curent = new TabItem(new Galvalia.Views.produitmpView(0, null) { DataContext = viewmodel }, string.Format("MP {0}", projectionEntity.produitlibelle), docname, null);
                    DevAVDbViewModel.DefaultMenu.Showdetail(curent);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Refuses deletion while the product appears in nomenclatures, fiches suiveuses,
        /// nomenclature essais, or any sales or purchase document line, checking through
        /// mydbinit.mycontext; the first hit shows its message and returns.
        /// </summary>
        public override void Delete(produit projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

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

                // The user is asked to confirm only after every usage check has passed.
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                // The entity comes from the list's context; Remove on this fresh context starts
                // tracking it as Deleted, and SaveChanges issues the delete.
                using (departmentContext CTX=new departmentContext())
                {
                    try
                    {
                        CTX.produits.Remove(projectionEntity);
                        CTX.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // A failed save only shows the message; execution continues to Refresh.
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Runs after the inner try whether or not the delete succeeded.
                Refresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After the base reload, reloads the saved masterview list and reassigns the previous
        /// Myviewid. Once loadgrid has run, that reassignment makes the setter send Myviewrefrech
        /// so listeners can reapply columns.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (refrechcolumns)
            {
                int myview = Myviewid;

                _view = mydbinit.GetListMasterview("produitCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);

                Myviewid = myview;
                this.RaisePropertyChanged(x => x.Myviewid);
            }

        }
        /// <summary>
        /// Set once by loadgrid from the view; used by export, print and OnEntitiesAssigned.
        /// </summary>
        public DevExpress.Xpf.Grid.GridControl grid_detail { get; set; }

        
        int _Myviewid;
        /// <summary>
        /// Id of the masterview layout in use.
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
                // Broadcasts only after the grid is loaded, so construction-time assignments stay
                // quiet.
                if (!_is_first && refrechcolumns)
                    Messenger.Default.Send("Myviewrefrech"); 
                
            }
        }

        masterview _Selectedview;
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

        List<masterview> _view;
        /// <summary>
        /// Reloads from mydbinit on every read, overwriting _view; returns null if loading throws,
        /// which is why callers use ?. on it.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("produitCollectionView", mycontext);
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

        /// <summary>
        /// Rebuilds the group list for the kind named by obj. A ComboBoxEditItem's ToString prefix
        /// is stripped so only the item text remains. Null or "Tous" turns grouping off and
        /// refilters at once; any other kind fills ProduitGroupe and selects its first entry, and
        /// that selection triggers the filter.
        /// </summary>
        [Command]
        public void RemplirGroupe(object obj)
        {
            try
            {


                if (obj == null) TypeGroupe = "Tous";
                else TypeGroupe = obj.ToString();

                TypeGroupe = TypeGroupe.Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", "");

                if (obj == null || TypeGroupe == "Tous")
                {
                    IsGroup = false;
                    this.RaisePropertyChanged(x => x.IsGroup);
                    Valider();
                    return;
                }

                ProduitGroupe = new ObservableCollection<mygroupeproduit>();


                // Text matching none of the cases leaves ProduitGroupe empty, so SelectedGroupe
                // becomes null and no refilter happens.
                switch (obj.ToString().Replace("DevExpress.Xpf.Editors.ComboBoxEditItem\u00A0: ", ""))
                {

                    case "Famille":
                        var q1 = mycontext.familles.Select(x => new { familleid = x.familleid, famillelibelle = x.famillelibelle }).ToList();
                        foreach (var item in q1)
                        {
                            int id = item.familleid;
                            String value = item.famillelibelle;
                            ProduitGroupe.Add(new mygroupeproduit { id = id, libelle = value });
                        }
                        break;
                    case "Sous Famille":
                        var q2 = mycontext.sousfamilles.Select(x => new { sousfamilleid = x.sousfamilleid, sousfamillelibelle = x.sousfamillelibelle }).ToList();
                        foreach (var item in q2)
                        {
                            int id = item.sousfamilleid;
                            String value = item.sousfamillelibelle;
                            ProduitGroupe.Add(new mygroupeproduit { id = id, libelle = value });
                        }
                        break;
                    case "Categorie":
                        var q3 = mycontext.categories.Select(x => new { categoryid = x.categoryid, categorylibelle = x.categorylibelle }).ToList();
                        foreach (var item in q3)
                        {
                            int id = item.categoryid;
                            String value = item.categorylibelle;
                            ProduitGroupe.Add(new mygroupeproduit { id = id, libelle = value });
                        }
                        break;
                    case "Type Produit":
                        var q4 = mycontext.typeproduits.Select(x => new { typeproduitid = x.typeproduitid, typeproduitlibelle = x.typeproduitlibelle }).ToList();
                        foreach (var item in q4)
                        {
                            int id = item.typeproduitid;
                            String value = item.typeproduitlibelle;
                            ProduitGroupe.Add(new mygroupeproduit { id = id, libelle = value });
                        }
                        break;
                    case "Fournisseur":
                        // Limits suppliers to those referenced by at least one produit; the
                        // distinct query is composed into the supplier query through Contains.
                        var distclt = mycontext.produits.Select(x => x.fournisseurid).Distinct();
                        if (distclt != null)
                        {
                            var q5 = mycontext.fournisseurs.Where(x => distclt.Contains(x.fournisseurid)).Select(x => new { fournisseurid = x.fournisseurid, nom = x.nom }).ToList();
                            foreach (var item in q5)
                            {
                                long id = item.fournisseurid;
                                String value = item.nom;
                                ProduitGroupe.Add(new mygroupeproduit { id = id, libelle = value });
                            }
                        }
                        break;
                }
                if (TypeGroupe == "Fournisseur")
                {
                    // The "Vide" entry with id 0 stands for products without a supplier;
                    // filterProduit maps id 0 to fournisseurid == null. It is appended last, so it
                    // is selected first only when no supplier qualifies.
                    ProduitGroupe.Add(new mygroupeproduit { id = 0, libelle = "Vide" });
                }
                this.RaisePropertyChanged(x => x.ProduitGroupe);

                IsGroup = true;
                this.RaisePropertyChanged(x => x.IsGroup);


                // Setting the first entry goes through the setter, which calls Valider when the
                // value is non-null and differs from the previous one.
                SelectedGroupe = ProduitGroupe.FirstOrDefault();
                this.RaisePropertyChanged(x => x.SelectedGroupe);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Raised manually by RemplirGroupe after each change.
        /// </summary>
        public bool IsGroup { get; set; }

        public int TypefilterIndex { get; set; }

        ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();
        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _produitGroupe = value;
                this.RaisePropertyChanged(x => x.ProduitGroupe);
            }
        }
        mygroupeproduit mySelectedGroupe;
        /// <summary>
        /// Current group entry; both its id and libelle feed filterProduit.
        /// </summary>
        public mygroupeproduit SelectedGroupe
        {
            get
            {
                return mySelectedGroupe;
            }
            set
            {
                // Reassigning the same entry neither refilters nor raises PropertyChanged.
                if (mySelectedGroupe == value) return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                {
                    Valider();
                }
                this.RaisePropertyChanged(x => x.SelectedGroupe);
            }
        }
        /// <summary>
        /// Empties the four selection collections in place and clears the tile texts, then
        /// refilters, so only the group choice still restricts the list.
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

                if (selectedcategory != null)
                {
                    selectedcategory.Clear();
                }
                if (selectedfamille != null)
                {
                    selectedfamille.Clear();
                }
                if (selectedsousfamille != null)
                {
                    selectedsousfamille.Clear();
                }
                if (selectedfournisseur != null)
                {
                    selectedfournisseur.Clear();
                }

                this.RaisePropertyChanged(x => x.Tilefamille);
                this.RaisePropertyChanged(x => x.Tilesousfamille);
                this.RaisePropertyChanged(x => x.Tilecategory);
                this.RaisePropertyChanged(x => x.Tilefournisseur);

                this.RaisePropertyChanged(x => x.Tilefiltre);
                Valider();
            }
            catch (Exception)
            {

                
            }
        }

        /// <summary>
        /// Closes the filter popup through ISOPEN, rebuilds the filter, then rebuilds Tilefiltre
        /// from TileGroupe and the four criterion tiles that filterProduit just set.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                ISOPEN = false;
                this.RaisePropertyChanged(x => x.ISOPEN);
                filterProduit();
                Tilefiltre = "Filtre     " + TileGroupe + "    " + Tilefamille + "         " + Tilesousfamille + "         " + Tilecategory + "         " + Tilefournisseur;
                this.RaisePropertyChanged(x => x.Tilefiltre);
                
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

    
            }
        }

        ObservableCollection<object> selectedfamille;
        public ObservableCollection<object> Selectedfamilles
        {
            get
            {
                return selectedfamille;
            }
            set
            {
                // Empty assignments are ignored, so the stored selection can be emptied only
                // through MyReset clearing it in place.
                if (mycalcul.Count(value) == 0) return;
                selectedfamille = value;
                this.RaisePropertyChanged(x => x.Selectedfamilles);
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
                if (mycalcul.Count(value) == 0) return;
                selectedsousfamille = value;
                this.RaisePropertyChanged(x => x.Selectedsousfamilles);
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
                if(mycalcul.Count(value)==0)return;
                selectedcategory = value;
                this.RaisePropertyChanged(x => x.Selectedcategorys);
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
                if (mycalcul.Count(value) == 0) return;
                selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseurs);

                
            }
        }
        public string TileGroupe { get; set; }
        public string Tilefamille { get; set; }
        public string Tilesousfamille { get; set; }
        public string Tilecategory { get; set; }
        public string Tilefournisseur { get; set; }
        public string Tilefiltre { get; set; }

        ObservableCollection<sousfamille> _lookupSousfamille;
        /// <summary>
        /// Loaded once from mycontext and cached; filterProduit compares selection counts against
        /// it and reads labels from it.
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
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _lookupSousfamille = value;
                this.RaisePropertyChanged(x => x.LookupSousfamilles);
            }
        }
        ObservableCollection<famille> _lookupfamille;
        /// <summary>
        /// Cached on first read, like LookupSousfamilles; filterProduit uses its count to decide
        /// whether a famille selection is partial.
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
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _lookupfamille = value;
                this.RaisePropertyChanged(x => x.Lookupfamilles);
            }
        }
        ObservableCollection<category> _lookupcategory;
        /// <summary>
        /// Cached on first read; its count decides whether a category selection is partial.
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
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _lookupcategory = value;
                this.RaisePropertyChanged(x => x.Lookupcategorys);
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
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _lookupfournisseur = value;
                this.RaisePropertyChanged(x => x.Lookupfournisseurs);
            }
        }
        /// <summary>
        /// Builds filtercriteria from the multi-selections and filterarticle from the group choice,
        /// updating each tile caption along the way. The dimension named by TypeGroupe is skipped
        /// among the multi-selections, so only the group combo governs it. A dimension filters only
        /// when some but not all items are selected: 3 of 10 familles restricts, 10 of 10 does not.
        /// </summary>
        void filterProduit()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<produit, bool>> filterarticle = null;
                System.Linq.Expressions.Expression<Func<produit, bool>> filtercriteria = null;

                List<int> distfamilleid = new List<int>();
                if (selectedfamille != null && TypeGroupe!="Famille")
                {
                    // Items are cast to famille, so a collection holding other types throws and
                    // the catch shows the message.
                    foreach (famille fa in selectedfamille)
                    {
                        distfamilleid.Add(fa.familleid);
                    }

                }

                bool isfamille=true;
                if (distfamilleid.Count() == 0 || distfamilleid.Count() == Lookupfamilles.Count())
                {
                    isfamille = false;
                }
                if (isfamille)
                {
                    Tilefamille = "Famille :";
                    foreach (famille f1 in Lookupfamilles.Where(x=> distfamilleid.Contains(x.familleid)))
                    {
                        Tilefamille = Tilefamille + " " + f1.famillelibelle; 
                    }
                    this.RaisePropertyChanged(x => x.Tilefamille);
                }
                else
                {
                    Tilefamille = "";
                    this.RaisePropertyChanged(x => x.Tilefamille);
                }
                /// Sous Famille

                List<int> distsousfamilleid = new List<int>();
                if (Selectedsousfamilles != null && TypeGroupe != "Sous Famille")
                {
                    foreach (sousfamille sf in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(sf.sousfamilleid);
                    }

                }

                bool issfamille = true;
                if (distsousfamilleid.Count() == 0 || distsousfamilleid.Count() == LookupSousfamilles.Count())
                {
                    issfamille = false;
                }
                if (issfamille)
                {
                    Tilesousfamille = "Sous Famille :";
                    foreach (sousfamille sf in LookupSousfamilles.Where(x=>distsousfamilleid.Contains(x.sousfamilleid)))
                    {
                        Tilesousfamille = Tilesousfamille + " " + sf.sousfamillelibelle;
                    }
                    this.RaisePropertyChanged(x => x.Tilesousfamille);

                }
                else
                {
                    Tilesousfamille = "";
                    this.RaisePropertyChanged(x => x.Tilesousfamille);

                }

                ///Catégory
                List<int> distcategoryid = new List<int>();
                if (selectedcategory != null && TypeGroupe != "Categorie")
                {
                    foreach (category ca in selectedcategory)
                    {
                        distcategoryid.Add(ca.categoryid);
                    }

                }

                bool iscategory = true;
                // Unlike famille and sous-famille, selecting every category still filters when
                // exactly one category exists, because of the != 1 term.
                if ( distcategoryid.Count()==0 || (distcategoryid.Count() == Lookupcategorys.Count() && distcategoryid.Count()!=1))
                {
                    iscategory = false;
                }

                if(iscategory)
                {
                    Tilecategory = "Catégorie :";
                    foreach (category p1 in Lookupcategorys.Where(x=> distcategoryid.Contains(x.categoryid)))
                    {
                        Tilecategory = Tilecategory + " " + p1.categorylibelle;
                    }
                    this.RaisePropertyChanged(x => x.Tilecategory);

                }
                else
                {
                    Tilecategory = "";
                    this.RaisePropertyChanged(x => x.Tilecategory);

                }
                ///Fournisseur
                List<long> distfournisseurid = new List<long>();
                if (Selectedfournisseurs != null && TypeGroupe != "Fournisseur")
                {
                    foreach (fournisseur p in Selectedfournisseurs)
                    {
                        distfournisseurid.Add(p.fournisseurid);
                    }

                }

                bool isfournisseur = true;
                if (distfournisseurid.Count() == 0 || (distfournisseurid.Count() == Lookupfournisseurs.Count() && distfournisseurid.Count() != 1))
                {
                    isfournisseur = false;
                }

                if (isfournisseur)
                {
                    Tilefournisseur = "Catégorie :";
                    foreach (fournisseur p1 in Lookupfournisseurs.Where(x => distfournisseurid.Contains(x.fournisseurid)))
                    {
                        Tilefournisseur = Tilefournisseur + " " + p1.nom;
                    }
                    this.RaisePropertyChanged(x => x.Tilefournisseur);

                }
                else
                {
                    Tilefournisseur = "";
                    this.RaisePropertyChanged(x => x.Tilefournisseur);

                }
                // Always assigned; each inactive dimension contributes true, so with nothing
                // selected this matches every row.
                filtercriteria = m =>
                     (issfamille ? distsousfamilleid.Contains(m.sousfamilleid) : true) &&
                     (isfamille ? distfamilleid.Contains(m.familleid) : true) &&
                     (iscategory ? distcategoryid.Contains((int)m.categoryid) : true) &&
                     (isfournisseur ? distfournisseurid.Contains((long)m.fournisseurid) : true);


                TileGroupe = "";
                // The lambdas below read SelectedGroupe through this when the expression is
                // evaluated, not a value copied here.
                if (SelectedGroupe != null && TypeGroupe != "Tous")
                {

                    switch (TypeGroupe)
                    {
                        case "Famille":
                            filterarticle = m => m.familleid == SelectedGroupe.id;
                            break;
                        case "Sous Famille":
                            filterarticle = m => m.sousfamilleid == SelectedGroupe.id;
                            break;
                        case "Categorie":
                            filterarticle = m => m.categoryid == SelectedGroupe.id;
                            break;
                        case "Type Produit":
                            filterarticle = m => m.typeproduitid == SelectedGroupe.id;
                            break;
                        case "Fournisseur":
                            // Id 0 is the "Vide" entry added by RemplirGroupe.
                            if (SelectedGroupe.id == 0)
                            {
                                filterarticle = m => m.fournisseurid == null;
                            }
                            else
                            {
                                filterarticle = m => m.fournisseurid == SelectedGroupe.id;
                            }
                            
                            break;
                    }
                    // Caption such as "Famille:" followed by the selected libelle; left empty when
                    // no group applies.
                    TileGroupe = TypeGroupe + ":" + SelectedGroupe.libelle;
                }

                System.Linq.Expressions.Expression<Func<produit, bool>> final_Expression = null;
                if (filtercriteria != null && filterarticle != null)
                {
                    // Both parts are joined with And so a row must satisfy the group choice and
                    // every active criterion.
                    final_Expression = And(filterarticle, filtercriteria);
                }
                else if (filtercriteria != null)
                {
                    final_Expression = filtercriteria;
                }
                else if (filterarticle != null)
                {
                    final_Expression = filterarticle;
                }

                // Replaces any previous FilterExpression, including the one set in
                // OnInitializeInRuntime.
                FilterExpression = final_Expression;

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called by the view with the grid control. The first non-null call stores it and applies
        /// the columns of the current Myviewid under Classename. Every call clears _is_first, so
        /// later Myviewid changes broadcast Myviewrefrech.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (DevExpress.Xpf.Grid.GridControl)obj;
                        Affectcolumns(grid_detail, Myviewid, Classename);
                    }
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends the rows the grid currently shows to a report: "0" selects Listearticle, "1"
        /// Listearticle2, and any other value does nothing. If VisibleItems is not an
        /// ObservableCollection&lt;object&gt;, the as cast yields null, ToList throws, and the
        /// message is shown.
        /// </summary>
        [Command]
        public void Print(string obj)
        {
            try
            {
                ObservableCollection<produit> articles = new ObservableCollection<produit>((grid_detail.VisibleItems as System.Collections.ObjectModel.ObservableCollection<object>).ToList().Select(x => x as produit));
                MyMasterObjectSource MyData = new MyMasterObjectSource();
                MyData.produits = articles;

                switch (obj)
                {
                    case "0":
                        mycalcul.ShowReport(MyData, "Listearticle");
                        break;
                    case "1":
                        mycalcul.ShowReport(MyData, "Listearticle2");
                        break;
                }
                

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
