/*
 * Pushes selected web products to the online store from a grid of products. Each bulk button
 * handler takes the selected grid rows and keeps those with a positive webid. It then runs one
 * per-product store call at a time, shows a progress window and pauses one second after every 100
 * calls. updatetooutlet and updatesousfamilles first resolve a product id from a SKU prefix, then
 * find or create the named collections. They then post a collect linking the product to each
 * collection. The handlers share the totalproductadded counter and the IsBusy flag, and
 * LayoutControl_Loaded decides which of these buttons the current user can see.
 */
using DevExpress.Xpf.LayoutControl;
using Galvalia.Model;
using Galvalia.Services;
using MailKit;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text;
using System.Net.Http;
using System.Net.WebSockets;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using System.IO.Ports;
using DevExpress.Xpf.Grid;
using System.Data.Common;
using DevExpress.Xpf.Editors;
using Dapper;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Connection settings are copied from mydbinit once, when the type is first used; later
        /// changes to mydbinit are not seen here. shopifyDomain and shopifyversion form the base
        /// address, and accessToken is sent as a header on every request.
        /// </summary>
        private static string shopUrl = mydbinit.apihost;
        private static string accessToken = mydbinit.apikey;
        private static string shopifyDomain = mydbinit.apidomain;

        private static string shopifyversion = mydbinit.apiversion;




        /// <summary>
        /// Puts one product into the "Outlet" collection on the store. A missing product or a
        /// rejected request is ignored; any exception is passed on to the caller.
        /// </summary>
        public async Task updatetooutlet(Galvalia.Model.vproduitsweb Myproduit)
        {
            // The trailing dash makes this a SKU prefix, so product code ABC12 searches for
            // ABC12-. Variant SKUs are presumably ABC12-something.
            string variantSku =Myproduit.produitcode+"-";
            var variants = await GetProductVariantsbyskuAsync(variantSku);
            // A product with no matching variant is skipped silently, so the caller's loop simply
            // moves on to the next one.
            if (variants == null || variants.Count == 0)
            {
               
                return;
            }

            //get product id
            string[] parts = variants.FirstOrDefault().Item1.Split('/');
            string productIdrest = parts[parts.Length - 1];


            string collectionName1 = "Outlet";


            // GetCollectionId returns null when no collection has this name. That null is what
            // triggers creation below, so the collection exists before the link is posted.
            long? collectionId1 = await GetCollectionId(collectionName1);


            if (!collectionId1.HasValue)
            {
                collectionId1 = await CreateCollectionAsync(collectionName1);

            }


            // A new HttpClient is built for each call, with the admin API path and version as base
            // address. The relative path collects.json resolves against it only because the base
            // address ends with a slash.
            using (var httpClient = new HttpClient())
            {
                // Définir les en-têtes requis
                httpClient.BaseAddress = new Uri($"https://{shopifyDomain}/admin/api/{shopifyversion}/");
                httpClient.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The anonymous object is serialized with its property names as written, giving a
                // body of the form {"collect":{"product_id":"123","collection_id":456}}. Note that
                // product_id is sent as a string.
                var json = JsonSerializer.Serialize(new
                {
                    collect = new { product_id = productIdrest, collection_id = collectionId1 }
                });

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync("collects.json", content);

                // A non-success status only reads the response body and throws it away. No error
                // reaches the caller, so the progress loop counts the product as handled either
                // way.
                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();

                }
            }


        }

        /// <summary>
        /// Puts one product into two collections: its category, and a sub-family collection named
        /// "subfamily-category". Failures are handled as in updatetooutlet.
        /// </summary>
        public async Task updatesousfamilles(Galvalia.Model.vproduitsweb Myproduit)
        {//update category 
            // Same variant lookup and id extraction as updatetooutlet; a product without matching
            // variants is skipped without any request.
            string variantSku =Myproduit.produitcode+"-";
            var variants = await GetProductVariantsbyskuAsync(variantSku);
            if (variants == null || variants.Count == 0)
            {
               
                return;
            }

            //get product id
            string[] parts = variants.FirstOrDefault().Item1.Split('/');
            string productIdrest = parts[parts.Length - 1];


            string collectionName1 = Myproduit.categorylibelle;

            // The sub-family collection name joins sub-family and category with a dash. For
            // example, sub-family Vis and category Inox give Vis-Inox, so the same sub-family
            // under two categories gets two separate collections.
            string collectionName2 = Myproduit.sousfamillelibelle +"-"+ Myproduit.categorylibelle;


            // Both names are looked up before either is created. Each missing one is then created
            // independently of the other.
            long? collectionId1 = await GetCollectionId(collectionName1);

            long? collectionId2 = await GetCollectionId(collectionName2);

            if (!collectionId1.HasValue)
            {
                collectionId1 = await CreateCollectionAsync(collectionName1);


            }
            if (!collectionId2.HasValue)
            {
                collectionId2 = await CreateCollectionAsync(collectionName2);

            }

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri($"https://{shopifyDomain}/admin/api/{shopifyversion}/");
                httpClient.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var json = JsonSerializer.Serialize(new
                {
                    collect = new { product_id = productIdrest, collection_id = collectionId1 }
                });

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync("collects.json", content);

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();

                }

                // The second link is posted on the same client, whatever the outcome of the first.
                // A failed category link does not prevent the sub-family link.
                var json2 = JsonSerializer.Serialize(new
                {
                    collect = new { product_id = productIdrest, collection_id = collectionId2 }
                });

                var content2 = new StringContent(json2, Encoding.UTF8, "application/json");
                var response2 = await httpClient.PostAsync("collects.json", content2);

                if (!response2.IsSuccessStatusCode)
                {
                    await response2.Content.ReadAsStringAsync();

                }
            }


        }

        /// <summary>
        /// Runs the image-to-variant association for every selected web product through
        /// AssociateMediaToVariantsAsync, keyed by product code.
        /// </summary>
        private async void btimage_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infoproduittoupdate = new infoproduittoupdate();
            var productService = new ProduitService();


            try
            {
                Galvalia.Services.MainResponseModel responseModel = new Galvalia.Services.MainResponseModel();
                // Any type other than 0 ends the handler immediately, with no message to the user.
                if (SelectedType.typeid != 0)
                {
                    return;
                }

                // The selection is cast to vproduitsweb and filtered to rows whose webid is set
                // and positive, so products not yet published to the web are dropped from the
                // batch.
                var selectedProduits = ((gridControl as DevExpress.Xpf.Grid.GridControl).SelectedItems as ObservableCollection<object>).Select(x => x as Galvalia.Model.vproduitsweb).ToList().Where(x=>x.webid != null  && x.webid>0).ToList();


                if (selectedProduits == null || !selectedProduits.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }


                // The progress window is sized to the filtered count, not to the raw selection.
                myindicator = new productupdateIndicator(selectedProduits.Count);
                myindicator.Show();



                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var item in selectedProduits)
                {                   
                    // Products are processed one after another, and each await finishes before the
                    // next product starts. An exception here ends the whole loop and skips the
                    // remaining products.
                    await AssociateMediaToVariantsAsync(item.produitcode);

                    requestCounter++;

                    // The counter is reset after each pause, so the test fires every 100th
                    // product. Thread.Sleep blocks the thread running the loop for that second.
                    if (requestCounter % 100== 0)
                    {
                        Thread.Sleep(1000);
                        requestCounter = 0;
                    }

                    // The notification and UpdateProgress both see the value before the increment.
                    // With three products the window receives 0, 1 and 2, and totalproductadded
                    // ends at 3.
                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded += 1;

                }
                myindicator.Close();
            }
            catch (Exception ex)
            {
                // On any exception the busy flag is cleared, the progress window is closed and the
                // error is shown.
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));

                myindicator?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the product-add view through mydbinit.Showwindow. Any exception is
                // swallowed, so a failure to open shows nothing.
                mydbinit.Showwindow(new productaddwebView());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same batch pattern as btimage_Click, but each selected web product gets updatebarcode
        /// with its product code and reference.
        /// </summary>
        private async void btupdatebarcode_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infoproduittoupdate = new infoproduittoupdate();
            var productService = new ProduitService();


            try
            {
                Galvalia.Services.MainResponseModel responseModel = new Galvalia.Services.MainResponseModel();
                if (SelectedType.typeid != 0)
                {
                    return;
                }

                var selectedProduits = ((gridControl as DevExpress.Xpf.Grid.GridControl).SelectedItems as ObservableCollection<object>).Select(x => x as Galvalia.Model.vproduitsweb).ToList().Where(x => x.webid != null && x.webid > 0).ToList();


                if (selectedProduits == null || !selectedProduits.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }


                myindicator = new productupdateIndicator(selectedProduits.Count);
                myindicator.Show();



                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var item in selectedProduits)
                {
                    // Barcode updates run one at a time, with the same pause and progress rules as
                    // the image loop.
                    await updatebarcode(item.produitcode, item.reference);

                    requestCounter++;

                    if (requestCounter % 100 == 0)
                    {
                        Thread.Sleep(1000);
                        requestCounter = 0;
                    }

                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded += 1;

                }
                myindicator.Close();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));

                myindicator?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the visibility of the admin buttons inside the layout once it is loaded. Buttons
        /// are found by name, and any name that is not found is just skipped.
        /// </summary>
        private void LayoutControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                var layoutControl = sender as LayoutControl;
                if (layoutControl == null)
                    return;

                var btnstamp = FindChild<SimpleButton>(layoutControl, "btupdatestk");
                if (btnstamp != null)
                {
                    // btupdatestk, btcategory and btimage are shown only when mydbinit.isroot is
                    // true, and collapsed otherwise, so they take no layout space.
                    btnstamp.Visibility = mydbinit.isroot ? Visibility.Visible : Visibility.Collapsed;
                }
                var btncategory = FindChild<SimpleButton>(layoutControl, "btcategory");
                if (btncategory != null)
                {
                    btncategory.Visibility = mydbinit.isroot ? Visibility.Visible : Visibility.Collapsed;
                }
                var btnimage = FindChild<SimpleButton>(layoutControl, "btimage");
                if (btnimage != null)
                {
                    btnimage.Visibility = mydbinit.isroot ? Visibility.Visible : Visibility.Collapsed;
                }
                var btnoutlet = FindChild<SimpleButton>(layoutControl, "btoutlet");
                if (btnoutlet != null)
                {
                    // The outlet button depends on the user id being exactly 1, not on isroot. Any
                    // exception in this block is swallowed, and buttons not yet handled keep their
                    // XAML visibility.
                    btnoutlet.Visibility = mydbinit.CurrentUser.userid == 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same batch pattern again, calling updatedescription with each product's code and
        /// reference.
        /// </summary>
        private async void btdescription_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infoproduittoupdate = new infoproduittoupdate();
            var productService = new ProduitService();


            try
            {
                Galvalia.Services.MainResponseModel responseModel = new Galvalia.Services.MainResponseModel();
                if (SelectedType.typeid != 0)
                {
                    return;
                }

                var selectedProduits = ((gridControl as DevExpress.Xpf.Grid.GridControl).SelectedItems as ObservableCollection<object>).Select(x => x as Galvalia.Model.vproduitsweb).ToList().Where(x => x.webid != null && x.webid > 0).ToList();


                if (selectedProduits == null || !selectedProduits.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }


                myindicator = new productupdateIndicator(selectedProduits.Count);
                myindicator.Show();



                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var item in selectedProduits)
                {
                    await updatedescription(item.produitcode,item.reference);

                    requestCounter++;

                    if (requestCounter % 100 == 0)
                    {
                        Thread.Sleep(1000);
                        requestCounter = 0;
                    }

                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded += 1;

                }
                myindicator.Close();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));

                myindicator?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Dispatches a menu item by its Tag. Comparing Tag.ToString() means a numeric or string
        /// tag of 1 or 2 both match, and any other tag does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var senderTag = e.Item.Tag;
                if (senderTag == null)
                    return;

                switch (senderTag.ToString())
                {
                    case "1":
                        // The click handlers receive null event arguments, so they must not read
                        // e.
                        btupdate_Click(sender, null);
                        break;
                    case "2":
                        btupdateprix_Click(sender, null);
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds every selected web product to the Outlet collection after the user confirms.
        /// </summary>
        private async void btoutlet_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infoproduittoupdate = new infoproduittoupdate();
            var productService = new ProduitService();


            try
            {
                Galvalia.Services.MainResponseModel responseModel = new Galvalia.Services.MainResponseModel();
                if (SelectedType.typeid != 0)
                {
                    return;
                }

                var selectedProduits = ((gridControl as DevExpress.Xpf.Grid.GridControl).SelectedItems as ObservableCollection<object>).Select(x => x as Galvalia.Model.vproduitsweb).ToList().Where(x => x.webid != null && x.webid > 0).ToList();


                if (selectedProduits == null || !selectedProduits.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }

                // Only a No answer cancels; with YesNo buttons, every other result goes on to the
                // batch.
                if (DXMessageBox.Show("Confirmation", "Voulez vous affecter ces produits dans la collection Outlet ?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                    return;


                myindicator = new productupdateIndicator(selectedProduits.Count);
                myindicator.Show();



                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var item in selectedProduits)
                {

                    // Each product goes through updatetooutlet. The Outlet collection lookup, and
                    // its creation if missing, is repeated for every product in the batch.
                    await updatetooutlet(item);

                    requestCounter++;

                    // Same pacing as the other batches: one second of blocking sleep after every
                    // 100 products.
                    if (requestCounter % 100 == 0)
                    {
                        Thread.Sleep(1000);
                        requestCounter = 0;
                    }

                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded += 1;

                }
                myindicator.Close();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));

                myindicator?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
