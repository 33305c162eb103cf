/*
 * Code-behind for a view that loads lookup lists for filtering and sends the products selected in
 * its grids to a web shop, one request at a time, while a progress window is shown. The lookup
 * properties read categories, families, sub-families, seasons, departments and suppliers from
 * mycontext without change tracking. All but the suppliers are cached in backing fields after the
 * first read. btnfiltre_Click hands these lists to the filter dialog and reloads through Afficher
 * when the dialog is accepted. The two send routines branch on selectedType.typeid: type 0 sends
 * whole products from gridControl and writes the returned webid back into the rows, while any
 * other type sends the rows of gridControltype through Envoyerattrebutestoweb. btupdate_Click asks
 * for confirmation, captures the chosen category into selectedcategory and shows a wait cursor
 * around its call to sendproductexception.
 */
using Galvalia.Model;
using Galvalia.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl
    {
        /// <summary>
        /// Rows of the product grid; the type 0 send routines find each sent product here by
        /// produitid and copy onto it the webid returned by the shop.
        /// </summary>
        public List<vproduitsweb> ListProduitsToUpdate { get; set; }

        public List<vproduit2stocksweb> ListproduitctviewsToUpdate { get; set; }
        /// <summary>
        /// Raises the change notification on every set, even when the same list is assigned again.
        /// </summary>
        public  List<Galvalia.Model.produit> SelectedProducts
        {
            get { return selectedProducts; }
            set
            {
                if (selectedProducts != value)
                {
                    selectedProducts = value;
                }
                RaisePropertyChanged(nameof(SelectedProducts));
            }
        }
        /// <summary>
        /// Thin wrapper over _Listedet2s whose setter tells bindings that a new collection was
        /// assigned.
        /// </summary>
        public ObservableCollection<synthesevente> Listedet2s
        {
            get
            {
                try
                {
                    return _Listedet2s;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged(nameof(Listedet2s));
            }
        }
        /// <summary>
        /// Same pattern as Listedet2s, over _Listedet3s.
        /// </summary>
        public ObservableCollection<synthesevente> Listedet3s
        {
            get
            {
                try
                {
                    return _Listedet3s;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged(nameof(Listedet3s));
            }
        }
        /// <summary>
        /// Weeks start on Monday, and week 1 is the first week holding at least four days of the
        /// new year, using the current culture's calendar. Real week numbers start at 1, so 0 comes
        /// back only when the call throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(mydate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            }
            catch (Exception)
            {

            }
            return 0;
        }
        public ObservableCollection<synthesevente> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged(nameof(Listedets));
            }
        }
        /// <summary>
        /// Loaded once on first read, keeping only web categories whose parentid is above 0 and
        /// passing them through categorieweb.GetInfo. Later reads return the cached list until the
        /// setter replaces it.
        /// </summary>
        public ObservableCollection<categorieweb> categoriewebs
        {
            get
            {
                try
                {
                    if (_LookUpcategoriewebs == null)
                    {
                        _LookUpcategoriewebs = new ObservableCollection<categorieweb>(categorieweb.GetInfo(mycontext.categoriewebs.AsNoTracking().Where(x => x.parentid > 0)).ToList());
                    }
                    return _LookUpcategoriewebs;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _LookUpcategoriewebs = value;
                RaisePropertyChanged(nameof(categoriewebs));
            }
        }
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles == null)
                    {
                        // AsNoTracking keeps these lookup rows out of the context's change
                        // tracker, so editing them is never saved by a later SaveChanges on
                        // mycontext.
                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());

                    }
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
                RaisePropertyChanged(nameof(sousfamilles));
            }
        }
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        // Same lazy load and cache as sousfamilles, from the familles table.
                        _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());

                    }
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
                RaisePropertyChanged(nameof(familles));
            }
        }
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons == null)
                    {
                        // Same lazy load and cache, from categories4.
                        _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged(nameof(saisons));
            }
        }
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        // Same lazy load and cache, from categories.
                        _rayons = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged(nameof(rayons));
            }
        }

        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    // Builds a fresh collection through fournisseur.GetfournisseurInfo on every
                    // read; the getter does not look at the backing field the setter writes.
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
                RaisePropertyChanged(nameof(LookUpfournisseurs));
            }
        }

        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog gets this view as its DataContext and its lookups get this view's
                // lists as sources.
                var  myview = new synthesefilter() { DataContext = this };
                // Makes the web-category filter area of the dialog visible for this view.
                myview.layoutctageoryweb.Visibility = Visibility.Visible;
                myview.lookfournisseur.ItemsSource = LookUpfournisseurs;
                myview.Lookfamille.ItemsSource = familles;
                myview.Looksousfamille.ItemsSource = sousfamilles;
                myview.Lookrayon.ItemsSource = rayons;
                myview.Looksaison.ItemsSource = saisons;
                myview.lookcategorieweb.ItemsSource = categoriewebs;
                // Preselects each lookup with the current filter values, so reopening the dialog
                // shows the last choices.
                myview.lookfournisseur.EditValue = Myfournisseurid;
                myview.Lookfamille.EditValue = Selectedfamilles;
                myview.Looksousfamille.EditValue = Selectedsousfamilles;
                myview.Lookrayon.EditValue = Selectedrayons;
                myview.Looksaison.EditValue = Selectedsaisons;
                myview.lookcategorieweb.EditValue = Selectedcategorywebs;
                // Only an accepted dialog reloads the list; cancelling leaves the current rows as
                // they are.
                if (myview.ShowDialog() == true)
                {
                    Afficher(null);
                }
            }
            catch (Exception)
            {

            }
        }


        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
            }
            catch (Exception)
            {

            }
        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
              
            }
            catch (Exception)
            {

            }
        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {

            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloads the list with the current filters, the same Afficher(null) call the
                // filter dialog makes on accept.
                Afficher(null);
            }
            catch (Exception)
            {

            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Counters for the type 0 send. totalproduct is set before the loop, and totalproductadded
        /// grows by one per product handled; each change is raised so bound progress text follows.
        /// </summary>
        public int totalproduct { get; set; }
        public int totalproductadded { get; set; }
       
        public TimeSpan Starttime { get; set; }
        public TimeSpan Endtime { get; set; }
        public TimeSpan Resulttime { get; set; }
        /// <summary>
        /// Plain auto-property, so every change has to be followed by RaisePropertyChanged by hand,
        /// as the send routines do.
        /// </summary>
        public bool IsBusy { get; set; }
        /// <summary>
        /// Sends products through ProduitService: UpdateProduitweb for type 0,
        /// Envoyerattrebutestoweb for other types. Being async void, it cannot be awaited, so it
        /// handles its own errors and closes its own progress window.
        /// </summary>
        async void sendproductwoocommerce()
        {
            productupdateIndicator myindicator = null;
             // One info object serves every request; each iteration overwrites produittoupdate
             // (and type on the attribute path) before the call.
             infoproduittoupdate info = new infoproduittoupdate();
             var produitService = new ProduitService();

              var stopwatch = new Stopwatch();
          
            MainResponseModel createResnap;
           
            try
            {
             
                // Type 0 sends whole products from gridControl; every other type sends rows of
                // gridControltype.
                if (selectedType.typeid == 0)
                {
                    var selectedrows = gridControl.SelectedItems;
                    // If SelectedItems is not an ObservableCollection<object>, rows is null and
                    // selectedproduits is null too, so the null check below returns.
                    var rows = selectedrows as ObservableCollection<object>;
                    var selectedproduits = rows?.Select(x => x as vproduitsweb).ToList();

                    if (selectedproduits == null)
                        return;
                    // The progress window is sized to the number of selected rows before the first
                    // request.
                    myindicator = new productupdateIndicator(selectedproduits.Count);
                    myindicator.Show();

                    totalproduct = mycalcul.Count(selectedproduits);
                    totalproductadded = 0;
                    RaisePropertyChanged(nameof(totalproduct));
                    RaisePropertyChanged(nameof(totalproductadded));


                    foreach (var pr in selectedproduits)
                    {
                        try
                        {


                            // requestCounter ends as the position of pr in the list, with IndexOf
                            // giving the first match. For example it is 0 for the first product
                            // and 100 for the 101st, which triggers the extra pause below.
                            int requestCounter = 0;

                            for (int i = 0; i < selectedproduits.Count; i++)
                            {

                                {
                                    requestCounter = selectedproduits.IndexOf(pr);
                                }
                            }

                            // Every product waits 2 seconds before its request, so 50 products
                            // take at least 100 seconds.
                            await System.Threading.Tasks.Task.Delay(2000);
                            info.produittoupdate = pr;
                            createResnap = await produitService.UpdateProduitweb(info);
                            // A response with IsSuccess false is not retried; the product still
                            // counts as handled and the loop moves on.
                            if (createResnap.IsSuccess)
                            {
                                if (createResnap.Content2 != null)
                                {
                                    // Content2 holds the product as returned by the shop. Its
                                    // webid is copied onto the row with the same produitid in both
                                    // the selection and ListProduitsToUpdate.
                                    var myproduct = JsonConvert.DeserializeObject<vproduitsweb>(createResnap.Content2.ToString());
                                    selectedproduits.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                    ListProduitsToUpdate.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                }
                                
                               
                            }

                            totalproductadded += 1;
                            RaisePropertyChanged(nameof(totalproductadded));
                            myindicator.UpdateProgress(totalproductadded);
                            // Vérifier si le compteur est un multiple de 100
                            if (requestCounter % 100 == 0)
                            {
                                // Positions 0, 100, 200 and so on get a second 2-second wait on
                                // top of the one before the request.
                                await System.Threading.Tasks.Task.Delay(2000);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception for one product stops the whole run. The window is
                            // closed, the selection cleared and the list reloaded before the
                            // message, and the remaining products are not sent.
                            IsBusy = false;
                            RaisePropertyChanged(nameof(IsBusy));
                            myindicator.Close();
                            gridControl.UnselectAll();
                            Afficher(null);
                            MessageBox.Show(ex.Message);
                            return;


                        }
                    }



                    // After a full run the list is reloaded so the grid shows current rows, then
                    // the progress window closes.
                    Afficher(null);
                   

                    myindicator.Close();
                  

                }
                else
                {

                    // Attribute path: the selection of gridControltype is sent as is, with no cast
                    // to a product type.
                    var selectedrows = gridControltype.SelectedItems;
                    var rows = selectedrows as ObservableCollection<object>;
                    // Type 3 needs the category captured by btupdate_Click; without one, nothing
                    // is sent and no window opens.
                    if (selectedType.typeid == 3 && selectedcategory == null)
                        return;
                    if (rows == null)
                        return;
                    myindicator = new productupdateIndicator(rows.Count);

                    myindicator.Show();

                    if (selectedType.typeid == 3)
                    {
                        info.category = selectedcategory;
                    }


                    var listproduittoMAJ = rows.ToList();

                    if (selectedType.typeid == 1)
                    {
                        // The loop below goes through the ordered copy.
                        listproduittoMAJ = rows.OrderBy(x => ((dynamic)x).ordre).ToList();
                    }
                    // Counts successful responses only and drives the progress window.
                    int requestCounter = 0;

                    foreach (var orderValue in listproduittoMAJ)
                    {

                      
                        try
                        {
                            info.produittoupdate = orderValue;
                            info.type = selectedType.typeid;
                            createResnap = await produitService.Envoyerattrebutestoweb(info);
                            // Failed responses do not advance the counter and the loop continues,
                            // so the window can end below its total, e.g. 8 of 10.
                            if (createResnap.IsSuccess)
                            {
                                requestCounter=requestCounter + 1;
                                
                                    myindicator.UpdateProgress(requestCounter);
                              
                            }

                          
                        }
                        catch (Exception ex)
                        {
                            // An exception stops the run; unlike type 0, the list is not reloaded
                            // here.
                            myindicator.Close();
                                gridControltype.UnselectAll();
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }

                    myindicator.Close();
                  
                }

            }
            catch (Exception exx)
            {
                IsBusy = true;
                RaisePropertyChanged(nameof(IsBusy));

                // The null check covers errors raised before the progress window was created.
                myindicator?.Close();




            }
        }
        /// <summary>
        /// Same flow as sendproductwoocommerce, but type 0 sends UpdateProduitwebshopify a
        /// vproduitstockprix per product. It carries the price after the active promotion and the
        /// product's rows from produitctviews.
        /// </summary>
        async void sendproductshopify()
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate info = new infoproduittoupdate();
            var produitService = new ProduitService();

            var stopwatch = new Stopwatch();

            MainResponseModel createResnap;

            try
            {

                if (selectedType.typeid == 0)
                {
                    var selectedrows = gridControl.SelectedItems;
                    var rows = selectedrows as ObservableCollection<object>;
                    var selectedproduits = rows?.Select(x => x as vproduitsweb).ToList();

                    if (selectedproduits == null)
                        return;
                    myindicator = new productupdateIndicator(selectedproduits.Count);
                    myindicator.Show();
                    // Distinct ids feed the two bulk queries below, so promotion lines and stock
                    // rows are read once for the whole selection instead of once per product.
                    var distproddid = selectedproduits.Select(x => x.produitid).Distinct().ToList();
                    decimal remise = 0;
                    // The active promotion is the one flagged isactif whose datefin is today or
                    // later; if several qualify, the one ending last is taken.
                    var mycodepromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                    List<detcodesoldepromo> detsolde = null;
                    DateTime now = DateTime.Now;
                    int Mycodepromoid = 0;
                    // modremise is read only when a promotion exists; Palieractif then gives the
                    // discount tier that applies at this moment.
                    int modremise = 1;
                    if (mycodepromo != null)
                    {
                        Mycodepromoid = mycodepromo.codesoldepromoid;
                        // Loads only the promotion lines of the selected products.
                        detsolde = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv => vv == x.produitid))).ToList();
                        modremise = mycodepromo.Palieractif(now);
                    }

                    totalproduct = mycalcul.Count(selectedproduits);
                    totalproductadded = 0;
                    RaisePropertyChanged(nameof(totalproduct));
                    RaisePropertyChanged(nameof(totalproductadded));
                    // Rows of produitctviews for all selected products, loaded once and split per
                    // product inside the loop.
                    var Listprod2 = mycontext.produitctviews.AsNoTracking().Where(x => distproddid.Any(vv => vv == x.produitid)).ToList();

                    foreach (var pr in selectedproduits)
                    {
                        try
                        {
                            // Reset for each product so a discount from the previous one never
                            // carries over.
                            remise = 0;
                            decimal pricetowrite = 0;
                            if (Mycodepromoid > 0)
                            {
                                
                                var detpromo = detsolde.Where(x => x.produitid == pr.produitid).FirstOrDefault();
                                if (detpromo != null)
                                {
                                    // Tiers 1 to 5 map to remise through remise5; any other value
                                    // leaves the discount at 0.
                                    switch (modremise)
                                    {
                                        case 1:
                                            remise = detpromo.remise;
                                            break;
                                        case 2:
                                            remise = detpromo.remise2;
                                            break;
                                        case 3:
                                            remise = detpromo.remise3;
                                            break;
                                        case 4:
                                            remise = detpromo.remise4;
                                            break;
                                        case 5:
                                            remise = detpromo.remise5;
                                            break;
                                    }
                                   
                                }
                            }


                            int requestCounter = 0;

                            // remise is a percentage in decimal arithmetic: with ttc_vente 50 and
                            // remise 20, the price is 50 × (1 − 0.2) = 40. With no promotion line
                            // it equals ttc_vente.
                            pricetowrite = pr.ttc_vente * (1 - (remise / 100));
                            // Position of pr in the selection, used for the extra pause at 0, 100,
                            // 200 and so on.
                            requestCounter = selectedproduits.IndexOf(pr);

                            // The delay here is awaited, so the UI thread stays free while this
                            // async void method waits.
                            await System.Threading.Tasks.Task.Delay(2000);
                            // Every produitctviews row of this product goes into lsproduit2s; the
                            // list can be empty.
                            var myproduittoupdate = Listprod2.Where(x => x.produitid == pr.produitid).ToList();
                            // prix_ttc keeps the undiscounted price alongside remise and
                            // prix_remise.
                            var vprod = new vproduitstockprix { produitid = pr.produitid, produitcode = pr.produitcode, reference = pr.reference, produitlibelle = pr.produitlibelle, categorylibelle = pr.categorylibelle, sousfamillelibelle = pr.sousfamillelibelle, prix_ttc = pr.ttc_vente, remise = remise, prix_remise = pricetowrite, lsproduit2s = myproduittoupdate };
                            info.produittoupdate = vprod;
                            createResnap = await produitService.UpdateProduitwebshopify(info);
                            if (createResnap.IsSuccess)
                            {
                                if (createResnap.Content2 != null)
                                {
                                    var myproduct = JsonConvert.DeserializeObject<vproduitsweb>(createResnap.Content2.ToString());
                                    selectedproduits.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                    ListProduitsToUpdate.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                }
                            }

                            totalproductadded += 1;
                            RaisePropertyChanged(nameof(totalproductadded));
                            myindicator.UpdateProgress(totalproductadded);
                            // Vérifier si le compteur est un multiple de 100
                            if (requestCounter % 100 == 0)
                            {
                                await System.Threading.Tasks.Task.Delay(2000);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception stops the remaining products after the window is
                            // closed, the selection cleared and the list reloaded.
                            IsBusy = true;
                            RaisePropertyChanged(nameof(IsBusy));
                            myindicator.Close();
                            gridControl.UnselectAll();
                            Afficher(null);
                            MessageBox.Show(ex.Message);
                            return;


                        }
                    }



                    Afficher(null);


                    myindicator.Close();


                }
                else
                {

                    // Attribute path as in sendproductwoocommerce; here the null-row check runs
                    // before the type 3 category check.
                    var selectedrows = gridControltype.SelectedItems;
                    var rows = selectedrows as ObservableCollection<object>;

                    if (rows == null)
                        return;
                    if (selectedType.typeid == 3 && selectedcategory == null)
                        return;
                    myindicator = new productupdateIndicator(rows.Count);

                    myindicator.Show();
                    if (selectedType.typeid == 3)
                    {
                        info.category = selectedcategory;

                    }



                    var listproduittoMAJ = rows.ToList();

                    if (selectedType.typeid == 1)
                    {
                        // Type 1 rows are again sent in ascending order of their ordre member,
                        // read through dynamic at run time.
                        listproduittoMAJ = rows.OrderBy(x => ((dynamic)x).ordre).ToList();
                    }
                    int requestCounter = 0;

                    foreach (var orderValue in listproduittoMAJ)
                    {


                        try
                        {
                            info.produittoupdate = orderValue;
                            info.type = selectedType.typeid;
                            createResnap = await produitService.Envoyerattrebutestoweb(info);
                            if (createResnap.IsSuccess)
                            {
                                requestCounter += 1;

                                myindicator.UpdateProgress(requestCounter);

                            }


                        }
                        catch (Exception ex)
                        {
                            myindicator.Close();
                            gridControltype.UnselectAll();
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }

                    myindicator.Close();

                }

            }
            catch (Exception exx)
            {
                IsBusy = true;
                RaisePropertyChanged(nameof(IsBusy));

                // Closes the window only if it was created before the failure.
                myindicator?.Close();




            }
        }
        /// <summary>
        /// Nothing is sent unless a type is selected and the user confirms.
        /// </summary>
        private async void btupdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The send routines read selectedType.typeid, so the click stops here while no
                // type is chosen.
                if (selectedType == null)
                {
                    return;
                }
                // With YesNo buttons, any answer other than No is Yes, and only that goes on.
                var choice = MessageBox.Show("Voulez vous envoyer les produits vers le site?", "Mise à jour des articles", MessageBoxButton.YesNo);
                if (choice == MessageBoxResult.No)
                    return;
            

                // The category chosen on the category lookup is captured before sending, because
                // type 3 needs it.
                selectedcategory = Selectedcategory;

                // The wait cursor is set before sendproductexception and reset as soon as that
                // call returns.
                this.Cursor = Cursors.Wait;
                // The shop comes from mydbinit.modewebApi: 3 or 4 Shopify, any other WooCommerce.
                sendproductexception();
                
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception)
            {

            }
        }
    }
}
