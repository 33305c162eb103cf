/*
 * Lets a user find a product by reference, barcode or code, build one image gallery per product
 * colour, and push those images to a Shopify store as product media through the GraphQL Admin API.
 * Typing in txtsearch sets SelectedProduct. Its setter shows or hides txtproduit and calls
 * remplircolors, which rebuilds ProductColors and, through LoadGalleries, the Galleries list bound
 * to ColorGalleryGrid. Images join a gallery through file dialogs or a file drop on the window,
 * and navigation and deletion move each gallery's CurrentImageIndex before the grid is rebound.
 * The upload button resolves the Shopify product id from variant SKUs, then sends one
 * productCreateMedia mutation per gallery image. The control is its own DataContext, and all
 * database queries share one lazily created departmentContext, which is disposed on close.
 */
using Galvalia.Model;
using DevExpress.Xpf.Charts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using System.Xml.Linq;
using System.Net.Http;
using System.Text;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Data;
using Dapper;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;
using DevExpress.Xpf.Core.Native;
using System.Data.SqlTypes;
using Syncfusion.Windows.Shared;
using DevExpress.Xpf.Grid.Native;

namespace Galvalia.Views
{
    public partial class shopifyimage2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for mycontext; it stays null until the getter first runs, or the setter
        /// puts a value in.
        /// </summary>
        private departmentContext _context;

        public departmentContext mycontext
        {
            get
            {
                // Assigns and returns in one expression: a departmentContext is created only when
                // none is held, so every query in the control goes through the same instance until
                // the setter replaces it.
                return this._context = this._context ?? new departmentContext(); ;
            }

            set
            {
                // Setting null here makes the next read create a new context.
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings refresh only when propertyName matches a property name exactly, so the string
        /// literals passed by callers must keep the same spelling as the properties.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // Nothing is subscribed until a binding attaches, so raising without this check would
            // dereference null.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Backing store for Selectedprouitimage.
        /// </summary>
        private produitimage _Selectedprouitimage;
        private produit _SelectedProduct;
        /// <summary>
        /// Backing store for Selectedvprouitimage, which SetSelectedUrl assigns.
        /// </summary>
        private produitimage _Selectedvprouitimage;
        /// <summary>
        /// Starts as an empty collection, so bindings see a list even before any product is
        /// selected.
        /// </summary>
        private ObservableCollection<ProductColor> _ProductColors = new ObservableCollection<ProductColor>();

        /// <summary>
        /// Kept as a field so that Afficher can close the dialog after its try/catch, whichever
        /// path was taken.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// The GraphQL endpoint. GetAllVariantsAsync uses it as a base address, and the upload loop
        /// posts to it directly.
        /// </summary>
        private string shopUrl = "https://store.example/admin/api/2024-04/graphql.json";
        /// <summary>
        /// Sent in the X-Shopify-Access-Token header of every request made here.
        /// </summary>
        private string accessToken = "YOUR_SHOPIFY_ACCESS_TOKEN";

        /// <summary>
        /// One ColorGallery per distinct colour of the selected product. LoadGalleries replaces
        /// this list, RefreshGrid binds it to ColorGalleryGrid, and the upload loop reads its
        /// ImagesPaths in list order.
        /// </summary>
        private List<ColorGallery> Galleries = new List<ColorGallery>();

        public ObservableCollection<produitimage> _productsgallery;
        public ObservableCollection<produitimage> _variationgallery;

        /// <summary>
        /// Mouse position recorded on button press; PreviewMouseMove measures the drag distance
        /// from it.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// DataContext is set to the control before loading, so XAML bindings resolve against the
        /// properties declared here. Entity has not been assigned at this point, so
        /// remplirproductsgallery returns without loading. Any exception from InitializeComponent
        /// or the calls after it is swallowed.
        /// </summary>
        public shopifyimage2View()
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
                remplirproductsgallery();
                testwp();
            }
            catch (Exception)
            {
            }
        }

        public async void testwp()
        {
            
        }

        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void MyPrint(object obj)
        {
            
        }

        private void Rr_Closed(object sender, EventArgs e)
        {
           
        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
      
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Both steps share one try, so if removing the menu entry throws, the context is not
        /// disposed.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("shopifyimageView");
                this.mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public virtual produitimage Selectedprouitimage
        {
            get
            {
                return this._Selectedprouitimage;
            }

            set
            {
                // Reference comparison: assigning the same object again raises no notification.
                if ((this._Selectedprouitimage == value))
                {
                    return;
                }

                this._Selectedprouitimage = value;
                this.RaisePropertyChanged("Selectedprouitimage");
            }
        }

        /// <summary>
        /// Assigned from txtsearch_EditValueChanged; a change triggers the colour and gallery
        /// reload below.
        /// </summary>
        public virtual produit SelectedProduct
        {
            get
            {
                return this._SelectedProduct;
            }

            set
            {
                if ((this._SelectedProduct == value))
                {
                    return;
                }

                this._SelectedProduct = value;
                this.RaisePropertyChanged("SelectedProduct");

                // Runs after the notification. txtproduit is visible only while a product is
                // selected, and remplircolors reloads colours and galleries for the new value.
                // Exceptions are swallowed, so the new value stays set even if the reload fails.
                try
                {
                    if (value == null)
                    {
                        txtproduit.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        txtproduit.Visibility = Visibility.Visible;
                    }

                    remplircolors();
                }
                catch (Exception ex)
                {


                }
            }
        }

        /// <summary>
        /// The order matters. First ProductColors is replaced by an empty collection through its
        /// setter, then LoadGalleries rebuilds Galleries and rebinds the grid, then one
        /// ProductColor per distinct colour label is added. With no product selected, both lists
        /// end up empty.
        /// </summary>
        private void remplircolors()
        {
            try
            {
                ProductColors = new ObservableCollection<ProductColor>();
                LoadGalleries();
                if (SelectedProduct != null)
                {
                    // Runs a database query on each call. For colour rows Red, Red and Blue, it
                    // adds Red and Blue once each; the query sets no order.
                    foreach (string color in mycontext.produitctviews.Where(x=>x.produitid==SelectedProduct.produitid).Select(x => x.couleurlibelle).Distinct() .Distinct())
                    {
                        ProductColors.Add(new ProductColor { ColorName = color });
                    }
                }
                // Raised again after filling, so the bindings re-read the collection once it holds
                // its entries.
                RaisePropertyChanged("ProductColors");
            }
            catch (Exception ex)
            {
                
            }
           
        }
        public ObservableCollection<ProductColor> ProductColors
        {
            get { return _ProductColors; }
            set
            {
                // Reference comparison: swapping in the same collection raises no notification.
                if (_ProductColors == value) return;
                _ProductColors = value;
                RaisePropertyChanged(nameof(ProductColors));
            }
        }

        public virtual produitimage Selectedvprouitimage
        {
            get
            {
                return this._Selectedvprouitimage;
            }

            set
            {
                if ((this._Selectedvprouitimage == value))
                {
                    return;
                }

                this._Selectedvprouitimage = value;
                this.RaisePropertyChanged("Selectedvprouitimage");
            }
        }

        /// <summary>
        /// Shows a progress dialog that moves from 10 to 100. When obj is not a long, it looks up a
        /// product from the search text. Errors are reported in a DXMessageBox.
        /// </summary>
        private void Afficher(Object obj)
        {
            try
            {
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);
                List<int> myrayons = new List<int>();
                List<int> mycats = new List<int>();
                List<int> myfg = new List<int>();
                List<int> mygs = new List<int>();
                List<int> mygss = new List<int>();
                if ((obj != null) && (obj is long))
                {
                }
                else
                {
                    // Only the typed text is lowercased here, and each column is lowercased inside
                    // the query. So "AB12" matches a product whose reference, barcode2 or
                    // produitcode is "ab12", and the first match is taken.
                    string rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        var produittrouve = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                        if (produittrouve != null)
                        {
                            long produittrouveid = produittrouve.produitid;
                        }
                    }
                }
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
            // Sits after the catch, so the dialog is closed both after a normal run and after an
            // error message.
            if (pb != null) { pb.Close(); }
        }

        private void Chartrayon1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                // Every point of the series gets the same colour, RGB 255,69,0, whatever its
                // value.
                e.DrawOptions.Color = System.Windows.Media.Color.FromRgb(255, 69, 0);
            }
            catch (Exception ex)
            {
            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, CustomDrawCrosshairEventArgs e)
        {
            try
            { }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Uses the current culture's calendar, with weeks starting on Monday and the first week
        /// being the first one with at least four days in the new year. Days before that week count
        /// in the previous year's last week. Returns 0 if the calendar throws.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                CultureInfo ci = CultureInfo.CurrentCulture;

                return ci.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);


            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        /// <summary>
        /// The product whose colour-independent gallery remplirproductsgallery loads, by produitid.
        /// </summary>
        public produitsview Entity { get; set; }

        public ObservableCollection<produitimage> productsgallery
        {
            get
            {
                return this._productsgallery;
            }

            set
            {
                if ((this._productsgallery == value))
                {
                    return;
                }

                this._productsgallery = value;
                this.RaisePropertyChanged("productsgallery");
            }
        }

        public ObservableCollection<produitimage> variationgallery
        {
            get
            {
                return this._variationgallery;
            }

            set
            {
                if ((this._variationgallery == value))
                {
                    return;
                }

                this._variationgallery = value;
                this.RaisePropertyChanged("variationgallery");
            }
        }

        /// <summary>
        /// Loads only the images with no couleurwebid, meaning those not tied to a web colour, for
        /// Entity's produitid, ordered by position and read without tracking. GetproduitimageInfo
        /// converts them before they are wrapped in a new collection.
        /// </summary>
        public void remplirproductsgallery()
        {
            try
            {
                if (Entity == null) return;
                productsgallery = new ObservableCollection<produitimage>(produitimage.GetproduitimageInfo(mycontext.produitimages.AsNoTracking().Where(x => x.couleurwebid == null && x.produitid == Entity.produitid).OrderBy(x => x.position)));
                // The setter has already notified when the collection changed; this raises again,
                // even when the reference is the same.
                RaisePropertyChanged("productsgallery");
            }
            catch (Exception)
            {
            }
        }
        public void remplirvriationsgallery()
        {
            try
            {
                // Returns early when Entity is null; otherwise it only asks bindings to re-read
                // variationgallery.
                if (Entity == null) return;
                RaisePropertyChanged("variationgallery");
            }
            catch (Exception)
            {
            }
        }

        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {
           
        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null makes Afficher take the text-search branch.
                Afficher(null);
            }
            catch (Exception)
            {
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void bprint_Click(object sender, RoutedEventArgs e)
        {
           
        }
        private string indicateurlib { get; set; }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
         
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }


        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape moves focus to the next element in tab order, and marking the event
                // handled stops the key from routing any further.
                if (e.Key == Key.Escape)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }



        private void mygrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void Afficher_Closed(object sender, EventArgs e)
        {
            try
            {
                // Re-runs Afficher with the text-search branch when the window that raised Closed
                // shuts.
                Afficher(null);
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Each edit queries the database for an exact, case-insensitive match on reference,
        /// barcode2 or produitcode. Empty text or no match sets SelectedProduct to null, which
        /// hides txtproduit and empties the colours and galleries, unless it was already null.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var produittrouve = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (produittrouve != null) // check for null first
                    {

                        this.SelectedProduct = produittrouve;

                    }
                    else
                    {
                        this.SelectedProduct = null;
                    }
                }
                else
                {
                    this.SelectedProduct = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        void affichedetails()
        {
            try
            {
              
                // Throws when Entity is null, and the catch below swallows it.
                var declinaisons = mycontext.produitctviews.Where(x => x.produitid == Entity.produitid);
                // Groups Entity's variant rows by couleurid and takes the label, web id and web
                // label from the first row of each group. A null couleurwebid becomes 0; for
                // example, colour 5 with no web id gives couleurwebid 0. The results are then
                // copied in memory into new produitctview objects.
                var dropdownListSource = declinaisons.GroupBy(x => new { x.couleurid }).Select(x => new { x.Key.couleurid, 
                    couleurlibelle = declinaisons.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurlibelle, 
                    couleurwebid = declinaisons.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid == null?0:declinaisons.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurwebid, 
                    couleurlibelleweb= declinaisons.Where(j => j.couleurid == x.Key.couleurid).FirstOrDefault().couleurlibelleweb }).ToList().Select(xx => new produitctview()
                    {
                       couleurid= xx.couleurid,
                    couleurlibelle= xx.couleurlibelle,
                    couleurwebid= xx.couleurwebid,
                    couleurlibelleweb= xx.couleurlibelleweb,
                }).ToList();
            }
            catch (Exception)
            {
            }
        }


        private void btcancelClick(object sender, RoutedEventArgs e)
        {
           
        }


        /// <summary>
        /// Returns one tuple per variant of up to 10 products whose SKU contains skuBase, with up
        /// to 100 variants read per product. The result is empty when nothing matches or the
        /// response has no data, and null when the request or the JSON parsing throws.
        /// </summary>
        public async Task<List<(string variantId, string inventoryItemId, string variantSku, string productId)>> GetAllVariantsAsync(string skuBase)
        {
            try
            {
                string query = @"
        query GetVariants($query: String!) {
          products(first: 10, query: $query) {
            edges {
              node {
                id
                title
                variants(first: 100) {
                  edges {
                    node {
                      id
                      sku
                      inventoryItem {
                        id
                      }
                    }
                  }
                }
              }
            }
          }
        }";

                // Wildcards on both sides make this a "contains" search. For skuBase "AB12-", the
                // search text is sku:*AB12-*.
                var variables = new
                {
                    query = $"sku:*{skuBase}*"
                };

                // Serialising the anonymous object gives a body with "query" and "variables"
                // members, the shape a GraphQL HTTP request takes.
                var requestJson = JsonSerializer.Serialize(new { query, variables });
                var request = new StringContent(requestJson, Encoding.UTF8, "application/json");

                // A client is created per call and disposed when the method exits. Posting to ""
                // targets the BaseAddress itself.
                using var client = new HttpClient
                {
                    BaseAddress = new Uri(shopUrl)
                };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);

                var response = await client.PostAsync("", request);
                var content = await response.Content.ReadAsStringAsync();
                // The HTTP status is not checked first, so a non-JSON error body makes Parse
                // throw, which leads to the null return.
                var json = JObject.Parse(content);

                var results = new List<(string variantId, string inventoryItemId, string variantSku, string productId)>();

                var products = json["data"]?["products"]?["edges"];
                if (products != null)
                {
                    foreach (var product in products)
                    {
                        var variants = product["node"]?["variants"]?["edges"];
                        if (variants != null)
                        {
                            foreach (var variant in variants)
                            {
                                var node = variant["node"];
                                string? inventoryItemId = node["inventoryItem"]?["id"]?.ToString();
                                string? variantId = node["id"]?.ToString();
                                string? sku = node["sku"]?.ToString();
                                // Read from the enclosing product node, so every tuple carries its
                                // parent product's id.
                                string? productId = product["node"]?["id"]?.ToString(); // <- ID de produit Shopify

                                // Variants without an id or inventory item id are skipped. sku and
                                // productId can still be null in the tuples that are kept.
                                if (!string.IsNullOrEmpty(variantId) && !string.IsNullOrEmpty(inventoryItemId))
                                {
                                    results.Add((variantId, inventoryItemId, sku, productId));
                                }
                            }
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Needs SelectedProduct. When it is null, the dereference below throws, and the catch
        /// shows it as an error message.
        /// </summary>
        private async void btupdateproduitimage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string skucode;
                // The trailing dash narrows the SKU search. Code "AB12" searches for "AB12-", so
                // variant SKUs such as "AB12-RED" match but "AB123" does not.
                skucode = SelectedProduct.produitcode + "-";
                var variants = await GetAllVariantsAsync(skucode);
                var productshopyid = "";
                if (variants != null && variants.Any())
                {
                    // When matches span several products, the first tuple's product receives all
                    // the images.
                    productshopyid = variants.FirstOrDefault().productId;
                }
                else
                {
                    DXMessageBox.Show("Erreur,Produit non existant au niveau web");
                    return;
                }
                // One client serves every upload in this click; it has no base address, so each
                // post names shopUrl in full.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);

                // Images are sent one per request, colour by colour, in the order they appear in
                // each colour's gallery (the pictures added by the add button or by a drop).
                int sent = 0;
                // A gallery without images adds nothing to sent.
                foreach (var color in Galleries)
                {

                    var images = color.ImagesPaths.Select(p => new ImageItem { Path = p });
                    foreach (var img in images)
                    {
                        // ReadAllBytes throws if a listed file has gone. The catch reports it, and
                        // the remaining images are not sent.
                        var base64 = Convert.ToBase64String(File.ReadAllBytes(img.Path));
                        // The shop fetches each image from this URL, which is a fixed prefix plus
                        // the local file name. For example, a local file named red1.jpg is
                        // requested as .../red1.jpg, so the file must be reachable under that
                        // name.
                        string pathlb = "https://images.example/images/03/" + (Path.GetFileName(img.Path));

                        string querymoney = @"mutation productCreateMedia($productId: ID!, $media: [CreateMediaInput!]!) {
                        productCreateMedia(productId: $productId, media: $media) {
                          media {
                            ... on MediaImage {
                              id
                              status
                              alt
                            }
                          }
                          mediaUserErrors {
                            code
                            field
                            message
                          }
                        }
                      }";

                        var jsonBody = JsonSerializer.Serialize(new
                        {
                            query = querymoney,
                            variables = new
                            {
                                productId = productshopyid,
                                media = new[]
                                {
                                  new {
                                       // The alt text is the colour name, with " - PRINCIPAL"
                                       // appended when the item's IsMain is true.
                                       alt = $"{color.ColorName}{(img.IsMain ? " - PRINCIPAL" : "")}",

                                    mediaContentType = "IMAGE",
                                    originalSource = pathlb
                                  }
                                }
                            }
                        });

                        var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                        // An HTTP error or a media error returned by the shop stops the loop and is
                        // shown by the catch below instead of the success message.
                        var res = await client.PostAsync(shopUrl, content);
                        var response = await res.Content.ReadAsStringAsync();
                        // The body is read before the status check, so a later parse step is only
                        // reached for success codes.
                        res.EnsureSuccessStatusCode();
                        var media = JObject.Parse(response)["data"]?["productCreateMedia"];
                        // A missing or non-object data.productCreateMedia also throws, for example
                        // when the response holds only top-level errors, and the raw response text
                        // becomes the message.
                        if (media?.Type != JTokenType.Object || media["mediaUserErrors"]?.HasValues == true) throw new Exception(response);
                        // Images accepted before a failure stay on the shop; sent counts only
                        // those accepted.
                        sent++;
                    }
                }

                // Shown once every image has been accepted, and only when at least one was sent.
                if (sent == 0) { MessageBox.Show("Aucune image à envoyer", "Shopify", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                MessageBox.Show("Toutes les images ont été envoyées avec succès", "Shopify", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A null argument is replaced by a new empty produitimage, so bindings always get an
        /// object. The notification raised afterwards names Selectedprouitimage, not the property
        /// that was just set.
        /// </summary>
        public void SetSelectedUrl(produitimage prodimg)
        {
            try
            {
                if (prodimg != null)
                {
                    Selectedvprouitimage = prodimg;


                }
                else
                {
                    Selectedvprouitimage = new produitimage();

                }
                RaisePropertyChanged("Selectedprouitimage");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Works on a ProductColor carried in the button's Tag. Files are referenced where they
        /// are, not copied, and a path already in the list (exact, case-sensitive string match) is
        /// not added twice.
        /// </summary>
        private void AddImages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.Tag is ProductColor color)
                {
                    var ofd = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Filter = "Images|*.png;*.jpg;*.jpeg" };
                    if (ofd.ShowDialog() == true)
                    {
                        foreach (var file in ofd.FileNames)
                        {
                            if (!color.Images.Any(i => i.Path == file))
                                color.Images.Add(new ImageItem { Path = file });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn && btn.Tag is ProductColor color)
                {
                    // The selection is copied to a list first, because removing items while
                    // enumerating the live query over the same collection would throw.
                    var selected = color.Images.Where(i => i.IsSelected).ToList();
                    foreach (var img in selected) color.Images.Remove(img);
                }
            }
            catch (Exception)
            {
            }
        }


        // Ouvrir image en zoom interactif
        private void Image_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only images whose source is a BitmapImage open the zoom window.
                if (sender is System.Windows.Controls.Image img && img.Source is BitmapImage bitmap)
                {
                    // Transform pour zoom et translation
                    ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                    TranslateTransform translateTransform = new TranslateTransform();
                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(scaleTransform);
                    transformGroup.Children.Add(translateTransform);

                    // Création de l'image de zoom
                    System.Windows.Controls.Image zoomImage = new System.Windows.Controls.Image
                    {
                        Source = bitmap,
                        RenderTransformOrigin = new Point(0.5, 0.5),
                        RenderTransform = transformGroup
                    };

                    // Ajout dans un ScrollViewer pour déplacer
                    ScrollViewer scrollViewer = new ScrollViewer
                    {
                        Content = zoomImage
                    };

                    Window zoomWindow = new Window
                    {
                        Title = "Zoom Image",
                        Width = 800,
                        Height = 600,
                        Content = scrollViewer
                    };

                    // Zoom avec molette
                    zoomImage.MouseWheel += (s, args) =>
                    {
                        // Each wheel notch scales by 1.1 up or 0.9 down. These don't cancel out:
                        // one notch up and one down leave a scale of 0.99, and two notches up give
                        // 1.21.
                        var zoom = args.Delta > 0 ? 1.1 : 0.9;
                        scaleTransform.ScaleX *= zoom;
                        scaleTransform.ScaleY *= zoom;
                    };

                    // Déplacement au drag
                    Point origin = new Point();
                    bool isDragging = false;

                    zoomImage.MouseLeftButtonDown += (s, args) =>
                    {
                        isDragging = true;
                        // Positions are taken relative to the zoom window, so the translation
                        // follows the mouse in window coordinates.
                        origin = args.GetPosition(zoomWindow);
                        // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming in even
                        // when the pointer leaves the image during a drag.
                        zoomImage.CaptureMouse();
                    };

                    zoomImage.MouseMove += (s, args) =>
                    {
                        if (isDragging)
                        {
                            var pos = args.GetPosition(zoomWindow);
                            translateTransform.X += (pos.X - origin.X);
                            translateTransform.Y += (pos.Y - origin.Y);
                            // The origin moves to the current point, so each move adds only the
                            // distance since the previous event.
                            origin = pos;
                        }
                    };

                    zoomImage.MouseLeftButtonUp += (s, args) =>
                    {
                        isDragging = false;
                        zoomImage.ReleaseMouseCapture();
                    };

                    // Modal: the method returns only after the zoom window is closed, and the
                    // local handlers and their captured state go with it.
                    zoomWindow.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        // ListBox_PreviewMouseLeftButtonDown : mémoriser le point de départ
        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Recorded with a null reference element; PreviewMouseMove measures in the same
                // frame, so the two positions can be compared.
                _dragStartPoint = e.GetPosition(null);
            }
            catch (Exception)
            {
            }
        }

        // ListBox_PreviewMouseMove : lancer drag & drop
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point position = e.GetPosition(null);
                    // A drag starts only once the pointer has moved past the system's minimum drag
                    // distance on either axis, so a plain click doesn't start one.
                    if (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        ListBox listBox = sender as ListBox;
                        if (listBox?.SelectedItem != null)
                        {
                            // The payload is the list's SelectedItem, not necessarily the item
                            // under the pointer. DoDragDrop returns once the drop finishes.
                            DragDrop.DoDragDrop(listBox, listBox.SelectedItem, DragDropEffects.Move);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // ListBox_Drop : réordonner les images
        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                ListBox listBox = sender as ListBox;
                if (listBox == null) return;

                if (e.Data.GetDataPresent(typeof(ImageItem)))
                {
                    ImageItem draggedItem = e.Data.GetData(typeof(ImageItem)) as ImageItem;
                    // The target is the item under the drop point, found through the DataContext
                    // of the element that was hit. Dropping on empty space, or on the dragged item
                    // itself, leaves the order unchanged.
                    ImageItem targetItem = (e.OriginalSource as FrameworkElement)?.DataContext as ImageItem;
                    if (draggedItem == null || targetItem == null || draggedItem == targetItem) return;

                    // If ItemsSource is not an ObservableCollection<ImageItem>, items is null and
                    // the catch swallows the failure.
                    ObservableCollection<ImageItem> items = listBox.ItemsSource as ObservableCollection<ImageItem>;
                    int draggedIdx = items.IndexOf(draggedItem);
                    int targetIdx = items.IndexOf(targetItem);
                    // For [A,B,C,D], dropping A on C moves index 0 to 2, giving [B,C,A,D]. An item
                    // dragged from another list has index -1, so Move throws and nothing changes.
                    items.Move(draggedIdx, targetIdx);
                }
            }
            catch (Exception)
            {
            }
        }
        //galeriee
        private void LoadGalleries()
        {
            try
            {

                // A new list on every call: image paths added for the previous product are dropped
                // when the selection changes.
                Galleries = new List<ColorGallery>();
                if (SelectedProduct != null)
                {
                    foreach (string color in mycontext.produitctviews.Where(x => x.produitid == SelectedProduct.produitid).Select(x => x.couleurlibelle).Distinct().Distinct())
                    {
                        Galleries.Add(new ColorGallery { ColorName = color });
                    }
                }
                    // Called even when no product is selected, so the grid is cleared.
                    RefreshGrid();
            }
            catch (Exception )
            { }
        }
        private void RefreshGrid()
        {
            try
            { 
                       // Galleries is a plain List with no change notifications; clearing
                       // ItemsSource first makes the grid rebind and show changed contents.
                       ColorGalleryGrid.ItemsSource = null;
                       ColorGalleryGrid.ItemsSource = Galleries;
        }
            catch (Exception )
            { }
        }

        private void PreviousImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is ColorGallery gallery)
            {
                if (gallery.ImagesPaths.Count > 0)
                {
                    // Adding the count before the modulo keeps the index non-negative: with 3
                    // images, index 0 goes back to 2.
                    gallery.CurrentImageIndex = (gallery.CurrentImageIndex - 1 + gallery.ImagesPaths.Count) % gallery.ImagesPaths.Count;
                    RefreshGrid();
                }
            }
        }

        private void NextImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is ColorGallery gallery)
            {
                if (gallery.ImagesPaths.Count > 0)
                {
                    // Wraps forward: with 3 images, index 2 goes to 0.
                    gallery.CurrentImageIndex = (gallery.CurrentImageIndex + 1) % gallery.ImagesPaths.Count;
                    RefreshGrid();
                }
            }
        }

        private void AddImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.Button btn)
                {
                    var couleurName = (sender as System.Windows.Controls.Button)?.Tag;
                    var gallery = btn.Tag as ColorGallery;

                    var ofd = new Microsoft.Win32.OpenFileDialog();
                    ofd.Filter = "Images (*.jpg;*.png)|*.jpg;*.png";
                    ofd.Multiselect = true;
                    if (ofd.ShowDialog() == true)
                    {
                        foreach (var file in ofd.FileNames)
                        {
                            // Copies into a relative "Images" folder under the current working
                            // directory, overwriting any file with the same name. Two picked files
                            // with the same name from different folders both end up stored under
                            // the same path.
                            string dest = System.IO.Path.Combine("Images", System.IO.Path.GetFileName(file));
                            System.IO.File.Copy(file, dest, true);
                            // gallery is null when the Tag is not a ColorGallery, so this throws
                            // after the first copy, and the catch swallows it.
                            gallery.ImagesPaths.Add(dest);

                        }
                        RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        private void DeleteImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button btn && btn.Tag is ColorGallery gallery)
            {
                if (gallery.ImagesPaths.Count > 0)
                {
                    // Removes the image currently shown, which is the one at CurrentImageIndex.
                    gallery.ImagesPaths.RemoveAt(gallery.CurrentImageIndex);
                    // After removing the last entry the index would point past the end, so it is
                    // pulled back to the new last slot; removing the only image leaves the index
                    // at 0, ready for the next image added.
                    if (gallery.CurrentImageIndex >= gallery.ImagesPaths.Count)
                        gallery.CurrentImageIndex = Math.Max(gallery.ImagesPaths.Count - 1, 0);
                    RefreshGrid();
                }
            }
        }

        // Drag & drop global pour ajouter images à toutes les galeries
        private void Window_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only file drops are handled, and no file-type filter is applied, unlike the
                // dialogs.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    foreach (var file in files)
                    {
                        string dest = System.IO.Path.Combine("Images", System.IO.Path.GetFileName(file));
                        // Every dropped file is copied into "Images", even when there is no
                        // gallery to list it in.
                        System.IO.File.Copy(file, dest, true);

                        // Ajoute à la première galerie ou selon logique
                        if (Galleries.Count > 0)
                            Galleries[0].ImagesPaths.Add(dest);
                    }
                    // Rebinding here shows the new paths in the first gallery's row.
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                
            }
        }
    }
}
