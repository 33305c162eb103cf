/*
 * Backs the product editing screen: commands that open related documents in tabs, price and margin
 * properties that feed a tax and price calculation, a two-way link between sale discount and net
 * price, a duplicate-reference check on the reference text box, and save commands. Price setters
 * store the value, raise change notification, then call calcul_taxe with a key naming the field
 * that changed. The Myremise_vente/Myttcnet pairs call each other and share the iscalremise flag
 * to stop the loop. Dupliquer and the "produit" case of CreateDocument put seed values into
 * mydbinit.InitNewProduit before creating the new product view model. SaveNew chains into
 * CreateDocument and SaveClose chains into MyClose.
 */
using System.Linq;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// ProduitViewModel
    /// </summary>
    public partial class ProduitViewModel : SingleObjectViewModel<produit, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {

        /// <summary>
        /// Dupliquer
        /// </summary>
        /// <param name="arg">The arg<see cref="object"/></param>
        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void Dupliquer(object arg)
        {
            // Duplicates the current product into a new-product tab. Every error in the body is
            // caught and swallowed, so a failure leaves no tab and shows no message.
            try
            {

                // Nothing happens while Mystate is false; the Mystate setter below is what enables
                // duplication.
                if (Mystate)
                {
                    string name = "produitViewNew";
                    var info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.NoFoundOrNotUnitOfWorkSource,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    // A new dictionary is assigned on each call, so keys from an earlier call
                    // never remain and each Add below meets an empty map and cannot hit a
                    // duplicate key.
                    mydbinit.InitNewProduit = new System.Collections.Generic.Dictionary<string, object>();
                    mydbinit.InitNewProduit.Add("famille", Entity.familleid);
                    mydbinit.InitNewProduit.Add("sousfamille", Entity.sousfamilleid);
                    mydbinit.InitNewProduit.Add("fournisseur", Entity.fournisseurid);
                    mydbinit.InitNewProduit.Add("typeproduitid", Entity.typeproduitid);
                    mydbinit.InitNewProduit.Add("libelle", Entity.produitlibelle);
                    mydbinit.InitNewProduit.Add("htachat", Entity.ht_achat);
                    mydbinit.InitNewProduit.Add("remiseachat", Entity.remise_achat);
                    mydbinit.InitNewProduit.Add("prixrevient", Entity.prix_revient);
                    mydbinit.InitNewProduit.Add("ttcachat", Entity.ttc_achat);
                    mydbinit.InitNewProduit.Add("pmarge", Entity.pmarge);
                    // The two margin amounts come from this view model's Myvmarge and Myvmarge2
                    // properties, not from Entity; the other values are read straight from Entity.
                    mydbinit.InitNewProduit.Add("vmarge", Myvmarge);
                    mydbinit.InitNewProduit.Add("htvente", Entity.ht_vente);
                    mydbinit.InitNewProduit.Add("ttcvente", Entity.ttc_vente);
                    mydbinit.InitNewProduit.Add("pmarge2", Entity.pmarge2);
                    mydbinit.InitNewProduit.Add("vmarge2", Myvmarge2);
                    mydbinit.InitNewProduit.Add("htvente2", Entity.ht_vente2);
                    mydbinit.InitNewProduit.Add("ttcvente2", Entity.ttc_vente2);
                    // All seed values are collected before MyClose runs, so the closing step does
                    // not change what goes into InitNewProduit.
                    MyClose();
                    // Creates the new product view model under the id "produitViewNew" and passes
                    // the current Entity; false selects the non-MP variant that CreateDocument
                    // passes as Ismp.
                    var prod = Create(null, info, name, Entity, 1, false);
                    prod.ParentViewModel = this;
                    // The tab id equals name, so it matches the id that the "produit" case of
                    // CreateDocument removes before it adds its own tab.
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = prod }, "Nouveau Produit", name));


                }


            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// The CreateDocument
        /// </summary>
        /// <param name="arg">The arg<see cref="object"/></param>
        public void CreateDocument(object arg)
        {
            // Opens a document chosen by the string arg. Lookup lists open in a tab with this view
            // model as parent, suppliers and clients open as new entities,
            // gamme/detgamme/taille/couleur go through DocumentManagerService, and "produit" opens
            // a blank product. An arg that matches no case does nothing.
            try
            {
                string name = "familleViewNew";
                var info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                {
                    UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.NoFoundOrNotUnitOfWorkSource,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The tab id comes from arg, for example "unite" gives "uniteView". A null arg
                // throws here, the catch below absorbs it, and nothing opens. A non-string arg
                // makes "arg as string" null, so no case matches.
                name = arg.ToString() + "View";
                switch (arg as string)
                {
                    case "groupe":


                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.groupeView() { DataContext = new groupeViewModel() { Myparent = this } }, "Groupes", name));

                        break;
                    case "famille":

                        var groupdoc = new familleViewModel() { };
                        groupdoc.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = groupdoc }, "Familles", name));

                        break;
                    // Sub-families open the same family list under the id "familleView", which is
                    // the same id the "famille" case produces ("famille" + "View").
                    case "sousfamille":
                        name = "familleView";
                        var idc = new familleViewModel();
                        idc.SetParentViewModel(this);
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = idc }, "Familles", name));

                        break;

                    case "category":

                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.categoryView() { DataContext = new categoryViewModel() { Myparent = this } }, "Catégories", name));

                        break;
                    case "category2":

                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category2View() { DataContext = new category2ViewModel() { Myparent = this } }, "Catégorie2s", name));
                        break;
                    case "category3":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category3View() { DataContext = new category3ViewModel() { Myparent = this } }, "Catégorie3s", name));
                        break;
                    case "category4":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category4View() { DataContext = new category4ViewModel() { Myparent = this } }, "Catégorie4s", name));
                        break;
                    case "unite":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.uniteView() { DataContext = new uniteViewModel() { Myparent = this } }, "Unités", name));

                        break;
                    case "fournisseur":
                        // The supplier case replaces the id with a fixed "fournisseurViewNew". The
                        // shared info has no PrimaryKey here, unlike the supplier case of
                        // EditDocument.
                        name = "fournisseurViewNew";

                        var fourn = fournisseurViewModel.Create(null, info, name);



                        fourn.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fournisseurView(0) { DataContext = fourn }, "Nouveau Fournisseur", name));
                        break;
                    case "client":
                        // Same pattern as the supplier case: fixed id, info without PrimaryKey,
                        // and this view model as parent.
                        name = "clientViewNew";

                        var client = clientViewModel.Create(null, info, name);


                        client.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView(0) { DataContext = client }, "Nouveau Client", name));
                        break;

                    case "gamme1":
                        // These entity types open through the document manager service with this
                        // view model as parent, so they never use name or info.
                        DocumentManagerService.ShowNewEntityDocument<gamme1>(this);
                        break;

                    case "gamme2":
                        DocumentManagerService.ShowNewEntityDocument<gamme2>(this);
                        break;
                    case "detgamme1":

                        DocumentManagerService.ShowNewEntityDocument<detgamme1>(this);
                        break;
                    case "detgamme2":

                        DocumentManagerService.ShowNewEntityDocument<detgamme2>(this);
                        break;
                    case "taille":
                        DocumentManagerService.ShowNewEntityDocument<taille>(this);
                        break;
                    case "couleur":
                        DocumentManagerService.ShowNewEntityDocument<couleur>(this);
                        break;
                    case "produit":
                        // Only family, sub-family and supplier are seeded here; prices are not
                        // copied, unlike Dupliquer.
                        mydbinit.InitNewProduit = new System.Collections.Generic.Dictionary<string, object>();
                        mydbinit.InitNewProduit.Add("famille", Entity.familleid);
                        mydbinit.InitNewProduit.Add("sousfamille", Entity.sousfamilleid);
                        mydbinit.InitNewProduit.Add("fournisseur", Entity.fournisseurid);
                        name = "produitViewNew";
                        // The current view is closed before the new product is created, after its
                        // ids have been read from Entity.
                        MyClose();
                        // Ismp chooses between the raw-material variant (id "produitmpViewNew",
                        // produitmpView) and the standard one (id "produitViewNew", produitView).
                        // Ismp is also passed on to Create.
                        if (Ismp == true)
                        {


                            name = "produitmpViewNew";
                            var prod = Create(null, info, name, null, 1, Ismp);
                            prod.ParentViewModel = this;

                            // RemoveByid is called with the same id just before Adddetail, which
                            // no other case does.
                            DevAVDbViewModel.DefaultMenu.RemoveByid(name);
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitmpView(0, null) { DataContext = prod }, "Nouveau MP", name));
                        }
                        else
                        {
                            var prod = Create(null, info, name, null, 1, Ismp);
                            prod.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.RemoveByid(name);
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = prod }, "Nouveau Produit", name));
                        }
                        break;
                }

            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// The EditDocument
        /// </summary>
        /// <param name="arg">The arg<see cref="object"/></param>
        public void EditDocument(object arg)
        {
            // Opens an existing record for editing. arg is expected to be FindCommandParameters,
            // whose Mymodel picks the view and whose Myid or Myidlong picks the record. A null
            // arg, or both ids zero, returns without opening anything.
            try
            {
                if (arg == null) return;

                FindCommandParametersConverter.FindCommandParameters chose = arg as FindCommandParametersConverter.FindCommandParameters;

                // Lookup views take the int-style Myid and the supplier takes Myidlong, so only
                // one of them needs to be non-zero; for example Myid 0 and Myidlong 15 passes.
                if (chose.Myid == 0 && chose.Myidlong == 0) return;


                // Every lookup case keeps this id unchanged; only the supplier case replaces it.
                string name = "familleViewNew";
                switch (chose.Mymodel)
                {
                    case "groupe":
                        

                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.groupeView() { DataContext = new groupeViewModel(chose.Myid) }, "Familles", name));

                        break;

                    case "famille":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = new familleViewModel(chose.Myid) }, "Familles", name));

                        break;
                    // Sub-families open in the family view by id, just as in CreateDocument.
                    case "sousfamille":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.familleView() { DataContext = new familleViewModel(chose.Myid) }, "Familles", name));

                        break;
                    case "category":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.categoryView() { DataContext = new categoryViewModel(chose.Myid) }, "Categories", name));

                        break;
                    case "category2":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category2View() { DataContext = new category2ViewModel(chose.Myid) }, "Categories2", name));

                        break;
                    case "category3":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category3View() { DataContext = new category3ViewModel(chose.Myid) }, "Categories3", name));

                        break;
                    case "category4":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.category4View() { DataContext = new category4ViewModel(chose.Myid) }, "Categories4", name));

                        break;
                    case "unite":
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.uniteView() { DataContext = new uniteViewModel(chose.Myid) }, "Unite", name));

                        break;
                    case "fournisseur":
                        // Each supplier gets its own tab id, for example Myidlong 15 gives
                        // "Fournisseur15", so different suppliers open side by side.
                        name = "Fournisseur" + chose.Myidlong;
                        var info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.NoFoundOrNotUnitOfWorkSource,
                            PrimaryKey = chose.Myidlong,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false,
                        };
                        // With PrimaryKey set in info, the view model is created for that supplier
                        // rather than for a new one.
                        var fourn = fournisseurViewModel.Create(null, info, name);


                        fourn.ParentViewModel = this;
                        // The header text reads Selectedfournisseur.nom from this product view
                        // model, not from the supplier that was just loaded.
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fournisseurView(0) { DataContext = fourn }, "Fournisseur " + Selectedfournisseur.nom, name));

                        break;
                }
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// The ComboBoxItems_CurrentChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.EventArgs"/></param>
        private void ComboBoxItems_CurrentChanged(object sender, System.EventArgs e)
        {

            // The first event only sets Loaded; from then on each change of the current item shows
            // that item's ToString in a message box.
            if (Loaded == true)
            {
                System.Windows.MessageBox.Show((((System.Windows.Data.CollectionView)sender).CurrentItem).ToString());

            }
            Loaded = true;

        }
        /// <summary>
        /// Gets or sets the value of Myfrais
        /// </summary>
        public decimal Myfrais
        {
            get
            {
                return _Myfrais;
            }
            set
            {
                // Notification and calcul_taxe run even when the value is unchanged, because they
                // sit outside the if; the same holds for every setter below.
                if (_Myfrais != value)
                {
                    _Myfrais = value;
                }
                this.RaisePropertyChanged(x => x.Myfrais);    
              // The string tells calcul_taxe which field changed. Each setter passes its own key,
              // and the keys must stay exactly as they are.
              calcul_taxe("frais"); 
            }
        }

        /// <summary>
        /// Gets or sets the value of Myvremiseachat
        /// </summary>
        public decimal Myvremiseachat
        {
            get
            {
                return _Myvremiseachat;
            }
            set
            {
                if (_Myvremiseachat != value)
                {
                    _Myvremiseachat = value;
                }
                this.RaisePropertyChanged(x => x.Myvremiseachat);
               // The key here is "vremise_achat" (with underscore), while Myvremisevente passes
               // "vremisevente" without one; each must keep the spelling calcul_taxe expects.
               calcul_taxe("vremise_achat");
            }
        }

        /// <summary>
        /// Gets or sets the value of Myvremisevente
        /// </summary>
        public decimal Myvremisevente
        {
            get
            {
                return _Myvremisevente;
            }
            set
            {
                if (_Myvremisevente != value)
                {
                    _Myvremisevente = value;
                }
                this.RaisePropertyChanged(x => x.Myvremisevente);
               calcul_taxe("vremisevente");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myvmarge
        /// </summary>
        public decimal Myvmarge
        {
            get
            {
                return _Myvmarge;
            }
            set
            {
                if (_Myvmarge != value)
                {
                    _Myvmarge = value;
                }
                this.RaisePropertyChanged(x => x.Myvmarge);
                // Dupliquer copies this value, and Myvmarge2, into the seed dictionary.
                calcul_taxe("vmarge");
            }
        }

        /// <summary>
        /// Gets or sets the value of Myvmarge2
        /// </summary>
        public decimal Myvmarge2
        {
            get
            {
                return _Myvmarge2;
            }
            set
            {
                if (_Myvmarge2 != value)
                {
                    _Myvmarge2 = value;
                }
                this.RaisePropertyChanged(x => x.Myvmarge2);
                calcul_taxe("vmarge2");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myvmarque
        /// </summary>
        public decimal Myvmarque
        {
            get
            {
                return _Myvmarque;
            }
            set
            {
                if (_Myvmarque != value)
                {
                    _Myvmarque = value;
                }
                this.RaisePropertyChanged(x => x.Myvmarque);
                // Same flow for the brand margin amount, keyed "vmarque".
                calcul_taxe("vmarque");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myht_achat
        /// </summary>
        public decimal Myht_achat
        {
            get
            {
                return _Myht_achat;
            }
            set
            {
                if (_Myht_achat != value)
                {
                    _Myht_achat = value;
                }
                this.RaisePropertyChanged(x => x.Myht_achat);
                // Changing the purchase price before tax triggers the recalculation keyed
                // "ht_achat".
                calcul_taxe("ht_achat");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myht_vente
        /// </summary>
        public decimal Myht_vente
        {
            get
            {
                return _Myht_vente;
            }
            set
            {
                if (_Myht_vente != value)
                {
                    _Myht_vente = value;
                }
                this.RaisePropertyChanged(x => x.Myht_vente);
                // Unlike most setters, both sale prices before tax wrap calcul_taxe in a try, so a
                // failure in the calculation never leaves this setter.
                try
                {
                    calcul_taxe("ht_vente");
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of Myht_vente2
        /// </summary>
        public decimal Myht_vente2
        {
            get
            {
                return _Myht_vente2;
            }
            set
            {
                if (_Myht_vente2 != value)
                {
                    _Myht_vente2 = value;
                }
                this.RaisePropertyChanged(x => x.Myht_vente2);
                try
                {
                    calcul_taxe("ht_vente2");
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of Myttc_achat
        /// </summary>
        public decimal Myttc_achat
        {
            get
            {
                return _Myttc_achat;
            }
            set
            {
                if (_Myttc_achat != value)
                {
                    _Myttc_achat = value;
                }
                this.RaisePropertyChanged(x => x.Myttc_achat);
                // Keyed "ttc_achat"; unlike the sale price with tax, no net price is derived here.
                calcul_taxe("ttc_achat");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myttc_vente
        /// </summary>
        public decimal Myttc_vente
        {
            get
            {
                return _Myttc_vente;
            }
            set
            {
                if (_Myttc_vente != value)
                {
                    _Myttc_vente = value;
                }
                this.RaisePropertyChanged(x => x.Myttc_vente); 
                calcul_taxe("ttc_vente");

                // After the tax step, the net price is rederived from the discount; for example
                // 120 with a 10 percent discount gives 120 × 0.9 = 108. A zero or negative
                // discount leaves the net equal to the gross. Assigning Myttcnet runs its setter,
                // which may recompute the discount in turn.
                Myttcnet = Myremise_vente > 0 ? Myttc_vente * (1 - (Myremise_vente / 100)) : Myttc_vente;
            }
        }

        /// <summary>
        /// Gets or sets the value of Myttc_vente2
        /// </summary>
        public decimal Myttc_vente2
        {
            get
            {
                return _Myttc_vente2;
            }
            set
            {
                if (_Myttc_vente2 != value)
                {
                    _Myttc_vente2 = value;
                }
                this.RaisePropertyChanged(x => x.Myttc_vente2);
                calcul_taxe("ttc_vente2");

                // Same derivation for the second price level, using Myremise_vente2 and Myttcnet2.
                Myttcnet2 = Myremise_vente2 > 0 ? Myttc_vente2 * (1 - (Myremise_vente2 / 100)) : Myttc_vente2;
            }
        }
        /// <summary>
        /// Gets or sets the value of Mytva_vente
        /// </summary>
        public decimal Mytva_vente
        {
            get
            {
                return _Mytva_vente;
            }
            set
            {
                if (_Mytva_vente != value)
                {
                    _Mytva_vente = value;
                }
                // The tax fields for sale and purchase (tva, fodec, dc) only store and notify;
                // none of them calls calcul_taxe.
                this.RaisePropertyChanged(x => x.Mytva_vente);
            }
        }
        /// <summary>
        /// Gets or sets the value of Myfodec_vente
        /// </summary>
        public decimal Myfodec_vente
        {
            get
            {
                return _Myfodec_vente;
            }
            set
            {
                if (_Myfodec_vente != value)
                {
                    _Myfodec_vente = value;
                }
                this.RaisePropertyChanged(x => x.Myfodec_vente);
            }
        }
        /// <summary>
        /// Gets or sets the value of Mydc_vente
        /// </summary>
        public decimal Mydc_vente
        {
            get
            {
                return _Mydc_vente;
            }
            set
            {
                if (_Mydc_vente != value)
                {
                    _Mydc_vente = value;
                }
                this.RaisePropertyChanged(x => x.Mydc_vente);
            }
        }

         
        /// <summary>
        /// Gets or sets the value of Mytva_achat
        /// </summary>
        public decimal Mytva_achat
        {
            get
            {
                return _Mytva_achat;
            }
            set
            {
                if (_Mytva_achat != value)
                {
                    _Mytva_achat = value;
                }
                this.RaisePropertyChanged(x => x.Mytva_achat);
            }
        }
        /// <summary>
        /// Gets or sets the value of Myfodec_achat
        /// </summary>
        public decimal Myfodec_achat
        {
            get
            {
                return _Myfodec_achat;
            }
            set
            {
                if (_Myfodec_achat != value)
                {
                    _Myfodec_achat = value;
                }
                this.RaisePropertyChanged(x => x.Myfodec_achat);
            }
        }
        /// <summary>
        /// Gets or sets the value of Mydc_achat
        /// </summary>
        public decimal Mydc_achat
        {
            get
            {
                return _Mydc_achat;
            }
            set
            {
                if (_Mydc_achat != value)
                {
                    _Mydc_achat = value;
                }
                this.RaisePropertyChanged(x => x.Mydc_achat);
            }
        }

        /// <summary>
        /// Gets or sets the value of Myremise_vente
        /// </summary>
        public decimal Myremise_vente
        {
            get
            {
                return _Myremise_vente;
            }
            set
            {
                if (_Myremise_vente != value)
                {
                    _Myremise_vente = value;
                }
                this.RaisePropertyChanged(x => x.Myremise_vente);
                // The discount is also written straight onto Entity.remise_vente, even when the
                // recomputation below is skipped.
                Entity.remise_vente = value;

                // iscalremise is true only while the Myttcnet setter is assigning this discount;
                // returning here stops that assignment from recomputing Myttcnet and looping back.
                if (iscalremise)
                {
                    return;
                }

                // Same formula as in the Myttc_vente setter.
                Myttcnet = Myremise_vente > 0 ? Myttc_vente * (1 - (Myremise_vente / 100)) : Myttc_vente;
            }
        }
        /// <summary>
        /// Gets or sets the value of Myttcnet
        /// </summary>
        public decimal Myttcnet
        {
            get
            {
                return _Myttcnet;
            }
            set
            {
                if (_Myttcnet != value)
                {
                    _Myttcnet = value;
                }
                this.RaisePropertyChanged(x => x.Myttcnet);
                try
                {


                    // When remiseinficheproduit is false, the net price does not drive the
                    // discount, and the value is only stored and shown.
                    if (mydbinit.remiseinficheproduit == false)
                    {
                        return;
                    }

                    // The flag must be set before Myremise_vente is assigned so that its setter
                    // returns early. The finally block clears it on every exit, including the
                    // early returns.
                    iscalremise = true;

                    // A gross price of zero or less skips the calculation, which also avoids
                    // dividing by zero.
                    if (Myttc_vente > 0)
                    {
                        // A net above the gross resets the discount to 0 and raises the gross to
                        // the net; for example gross 100 and net 120 give discount 0 and gross
                        // 120. Otherwise the discount is (1 − net/gross) × 100, for example net
                        // 108 on gross 120 gives 10.
                        if (Myttcnet > Myttc_vente)
                        {

                            Myremise_vente = 0;
                            Myttc_vente = Myttcnet;
                        }
                        else Myremise_vente = (1 - (Myttcnet / Myttc_vente)) * 100;

                    }
                }
                catch (System.Exception ex)
                {
                    return;
                }
                finally
                {
                    iscalremise = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of Myttcnet2
        /// </summary>
        public decimal Myttcnet2
        {
            get
            {
                return _Myttcnet2;
            }
            set
            {
                if (_Myttcnet2 != value)
                {
                    _Myttcnet2 = value;
                }
                this.RaisePropertyChanged(x => x.Myttcnet2);
                try
                {


                    // Mirrors the Myttcnet setter for the second price level, gated by the same
                    // setting.
                    if (mydbinit.remiseinficheproduit == false)
                    {
                        return;
                    }

                    // Same guard flag as level one, so the Myremise_vente2 setter returns before
                    // recomputing Myttcnet2.
                    iscalremise = true;

                    if (Myttc_vente2 > 0)
                    {
                        // Same rule as level one: a net above the gross clears the discount and
                        // lifts the gross, and otherwise the discount percentage is derived from
                        // net over gross.
                        if (Myttcnet2 > Myttc_vente2)
                        {

                            Myremise_vente2 = 0;
                            Myttc_vente2 = Myttcnet2;
                        }
                        else Myremise_vente2 = (1 - (Myttcnet2 / Myttc_vente2)) * 100;

                    }
                }
                catch (System.Exception ex)
                {
                    return;
                }
                finally
                {
                    iscalremise = false;
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of Myremise_vente2
        /// </summary>
        public decimal Myremise_vente2
        {
            get
            {
                return _Myremise_vente2;
            }
            set
            {
                if (_Myremise_vente2 != value)
                {
                    _Myremise_vente2 = value;
                }
                this.RaisePropertyChanged(x => x.Myremise_vente2);
                // Written to Entity.remise_vente2 before the guard check, just as for level one.
                Entity.remise_vente2 = value;

                // Stops recursion when this set comes from the Myttcnet2 setter.
                if (iscalremise)
                {
                    return;
                }

                Myttcnet2 = Myremise_vente2 > 0 ? Myttc_vente2 * (1 - (Myremise_vente2 / 100)) : Myttc_vente2;
            }
        }
        /// <summary>
        /// Gets or sets the value of Myremise_achat
        /// </summary>
        public decimal Myremise_achat
        {
            get
            {
                return _Myremise_achat;
            }
            set
            {
                if (_Myremise_achat != value)
                {
                    _Myremise_achat = value;
                }
                this.RaisePropertyChanged(x => x.Myremise_achat);
                // The purchase discount percentage uses the key "remise_achat", which is distinct
                // from the "vremise_achat" amount key.
                calcul_taxe("remise_achat");
            }
        }
        /// <summary>
        /// Gets or sets the value of Mymarge
        /// </summary>
        public decimal Mymarge
        {
            get
            {
                return _Mymarge;
            }
            set
            {
                if (_Mymarge != value)
                {
                    _Mymarge = value;
                }
                this.RaisePropertyChanged(x => x.Mymarge);
                // The margin percentages for levels one and two and the brand margin each trigger
                // the recalculation under their own key.
                calcul_taxe("marge");
            }
        }

        /// <summary>
        /// Gets or sets the value of Mymarge2
        /// </summary>
        public decimal Mymarge2
        {
            get
            {
                return _Mymarge2;
            }
            set
            {
                if (_Mymarge2 != value)
                {
                    _Mymarge2 = value;
                }
                this.RaisePropertyChanged(x => x.Mymarge2);
                calcul_taxe("marge2");
            }
        }
        /// <summary>
        /// Gets or sets the value of Mymarque
        /// </summary>
        public decimal Mymarque
        {
            get
            {
                return _Mymarque;
            }
            set
            {
                if (_Mymarque != value)
                {
                    _Mymarque = value;
                }
                this.RaisePropertyChanged(x => x.Mymarque);
                calcul_taxe("marque");
            }
        }
        /// <summary>
        /// Gets or sets the value of Myprixrevient
        /// </summary>
        public decimal Myprixrevient
        {
            get
            {
                return _Myprixrevient;
            }
            set
            {
                if (_Myprixrevient != value)
                {
                    _Myprixrevient = value;
                }
                // Only stores and notifies; no recalculation follows from setting the cost price.
                this.RaisePropertyChanged(x => x.Myprixrevient);              
            }
        }
        /// <summary>
        /// Gets or sets the value of ShowIndicator
        /// </summary>
        public bool ShowIndicator
        {
            get
            {
                return _ShowIndicator;
            }
            set
            {
                // Stores the value without raising property-changed.
                _ShowIndicator = value;
            }
        }
        /// <summary>
        /// Gettxtreference
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        /// <exception cref="System.Exception"></exception>
        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void Gettxtreference(object obj)
        {
            // Keeps the given TextEdit in myreference, which Myreference_TextChanged reads, and
            // attaches a TextInput handler to it. Each call attaches one more handler. If obj is
            // not a TextEdit, myreference becomes null and the subscription throws. Exceptions are
            // rethrown with "throw;", which keeps the original stack trace.
            try
            {

                if (obj != null)
                {
                    myreference = obj as DevExpress.Xpf.Editors.TextEdit;

                    myreference.TextInput += new System.Windows.Input.TextCompositionEventHandler(Myreference_TextInput);
                }

            }
            catch (System.Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// The Myreference_TextInput
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.Windows.Input.TextCompositionEventArgs"/></param>
        private void Myreference_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {

        }
        /// <summary>
        /// The Myreference_TextChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.Windows.Controls.TextChangedEventArgs"/></param>
        private void Myreference_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            // Colors the reference text red when it matches a reference already stored for another
            // product, and black otherwise.
            try
            {
                if (myreference != null)
                {
                    // Empty text returns early and leaves the current color as it is.
                    if (string.IsNullOrEmpty(myreference.Text))
                    {
                        return;
                    }
                    // References are loaded from the database only once and then cached in
                    // listref. References added later are not seen until isloadreference is reset.
                    if (isloadreference == false)
                    {
                        // A new product checks against all references. An existing one leaves out
                        // its own produitid, so its saved reference does not flag itself.
                        if (IsNew())
                        {
                            listref = mydbinit.mycontext.produits.Select(x => x.reference).Distinct().ToList();
                        }
                        else
                        {
                            listref = mydbinit.mycontext.produits.Where(x => x.produitid != Entity.produitid).Select(x => x.reference).Distinct().ToList();
                        }
                        isloadreference = true;
                    }


                    // Only the all-upper and all-lower forms are compared; for example "Ab12"
                    // checks "AB12" and "ab12", so a stored mixed-case "Ab12" does not match.
                    if (listref.Contains(myreference.Text.ToUpper()) || listref.Contains(myreference.Text.ToLower()))
                    {
                        myreference.Foreground = brred;
                    }
                    else myreference.Foreground = brblack;

                }

            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// SaveNew
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void SaveNew()
        {
            // Saves, then opens a blank product seeded with this product's family, sub-family and
            // supplier. If SaveCore throws, no new document opens and the message is shown
            // instead.
            try
            {
                SaveCore();
                CreateDocument("produit");
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The SaveClose
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void SaveClose()
        {
            // Closes only after SaveCore returns, so a failed save leaves the view open and shows
            // the error.
            try
            {
                SaveCore();
                MyClose();
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Gets or sets the value of Mystate
        /// </summary>
        public bool Mystate
        {
            get
            {
                return _Mystate;
            }
            set
            {
                // Mystate gates Dupliquer; while it is false, the duplicate command does nothing.
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }
    }
}
