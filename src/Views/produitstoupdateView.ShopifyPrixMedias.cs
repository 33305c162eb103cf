/*
 * Pushes the selected web products of this WPF view to a Shopify store and reads and updates that
 * store through its Admin API. The two button handlers take the grid selection, keep rows with a
 * positive webid and send one awaited request per product, with a progress window and a one second
 * pause after every hundred products. The Shopify helpers post GraphQL to shopUrl, or call REST
 * endpoints under shopifyDomain and shopifyversion, with accessToken as the header.
 * AssociateMediaToVariantsAsync, updatedescription and updatebarcode first call
 * GetProductVariantsbyskuAsync with produitcode plus a dash to find the product and its variants.
 * Each helper builds its own HttpClient and swallows exceptions, so a failure only shows up as a
 * null result or as no change in the store.
 */
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Galvalia.Services;
using DevExpress.Xpf.Core;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When the edited cell belongs to the qtestock column, PostEditor commits the editor's
        /// value straight away instead of waiting for the user to leave the cell. Any exception is
        /// ignored, so a failed commit leaves the grid as it was and shows no message.
        /// </summary>
        private void CellValue2Changing(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "qtestock")
                {
                    e.Source.PostEditor();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs Afficher with a null argument. Any exception it throws is swallowed, so the user
        /// sees no error.
        /// </summary>
        private void btncheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception exx)
            {

            }
        }
        private int SelectedIndex { get; set; }
        /// <summary>
        /// Stores the tab index just selected in SelectedIndex. Nothing else happens when the tab
        /// changes.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {

            try
            {
                SelectedIndex = e.NewSelectedIndex;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends the TTC sale price and the discounted price of each selected web product to the
        /// store, one awaited call to UpdatePrixbyparentid at a time. The discount comes from the
        /// active promotion code with the latest end date.
        /// </summary>
        private async void btupdateprix_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate info = new infoproduittoupdate();
            Services.ProduitService produitService = new Services.ProduitService();
            var sw = new Stopwatch();
            try
            {
                var sm = new Services.MainResponseModel();
                // Only the Product type goes on. Any other type returns at once, without a message
                // and without opening the progress window.
                if(SelectedType.typeid != (int)typeadd.Product)
                {
                    return;
                }
                // If SelectedItems is not an ObservableCollection<object>, the null-conditional
                // gives null and ToList throws, so the catch below closes the window and shows the error.
                // Items that are not vproduitsweb become null and would throw in the webid filter.
                List<vproduitsweb> vproduitswebl = ((gridControl.SelectedItems as ObservableCollection<object>)?.Select(x => x as vproduitsweb)).ToList();
                var observableCollection = vproduitswebl;
                // Because webid is nullable and null > 0 is false, rows with no webid are dropped
                // together with rows whose webid is zero or negative.
                vproduitswebl = observableCollection != null ? observableCollection.Where(x => x.webid > 0).ToList() : null;
                if (vproduitswebl == null || !vproduitswebl.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }
                // The distinct product ids limit the promotion detail query to the products that
                // were selected.
                var distproddid = vproduitswebl.Select(x => x.produitid).Distinct().ToList();
                decimal remise = 0;
                // Takes an active code whose end date is today or later. When several match, the
                // one ending last wins, so a code that ends today still applies.
                codesoldepromo? mycode = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true &&
                 x.datefin >= System.DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                List<Model.detcodesoldepromo> detsolde = null;
                DateTime tt = System.DateTime.Now;
                int Mycodepromoid = 0;
                int modremise=1;
                if (mycode != null)
                {
                    Mycodepromoid = mycode.codesoldepromoid;
                    // The detail rows of that code are loaded once, before the loop. Palieractif
                    // then gives the tier, which picks one of the five remise columns for every
                    // product in this run.
                    detsolde = Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv=>vv== x.produitid))).ToList();
                    modremise = mycode.Palieractif(tt);
                }
                myindicator = new productupdateIndicator(vproduitswebl.Count);
                myindicator.Show();
                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var pp in vproduitswebl)
                {
                    // Resetting the discount for each product stops a product with no detail row
                    // from getting the previous product's discount.
                    remise = 0;
                    if (Mycodepromoid > 0)
                    {
                        var dd = detsolde.Where(x => x.produitid == pp.produitid).FirstOrDefault();
                        if (dd != null)
                        {
                            // Tiers 1 to 5 choose remise to remise5. Any other value, or a product
                            // with no detail row, leaves the discount at 0.
                            switch (modremise)
                            {
                                case 1:
                                    remise= dd.remise;
                                    break;
                                case 2:
                                    remise = dd.remise2;
                                    break;
                                case 3:
                                    remise = dd.remise3;
                                    break;
                                case 4:
                                    remise = dd.remise4;
                                    break;
                                case 5:
                                    remise = dd.remise5;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    requestCounter++;
                    if(pp.webid != null && pp.webid >0)
                    {
                        // Prices are rounded to three decimals. For example, ttc_vente 120.5 with
                        // remise 20 gives prix_ttc 120.500 and prix_remise 120.5 × 0.8 = 96.400;
                        // with no discount both values are 120.500.
                        var vv = new vproduitstockprix { produitid = pp.produitid, reference = pp.reference, produitcode = pp.produitcode,  productwebid= pp.webid.Value
                        , prix_ttc= decimal.Round(pp.ttc_vente, 3), prix_remise=remise>0? decimal.Round(pp.ttc_vente * (1- remise/100),3): decimal.Round(pp.ttc_vente, 3) };
                        info.produittoupdate = vv;
                        // The same info object is reused, and its produittoupdate is replaced
                        // before each await. This works only because the calls run one after
                        // another.
                        var rs = await produitService.UpdatePrixbyparentid(info);
                        // A service error ends the whole loop through the catch. Products before
                        // it keep their new prices and the rest are not sent.
                        if (rs.ErrorMessage != null) throw new Exception(rs.ErrorMessage);
                    }
               
                    // After every 100 requests the thread sleeps one second and the counter starts
                    // again from zero. The progress window does not refresh during that second.
                    if (requestCounter % 100 == 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        requestCounter = 0;
                    }
                    // The counter is announced and passed to the indicator before it is
                    // incremented, so the value shown counts the products finished before this
                    // one.
                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded = totalproductadded + 1;
                }
                // The window is closed here only when the loop completes. On failure the catch
                // closes it instead.
                myindicator.Close();

            }
            catch (Exception ex)
            {
                // On any failure IsBusy is set to false, the progress window is closed and the error
                // is shown. Products already sent stay updated, because nothing is rolled back.
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));
                myindicator?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Runs updatesousfamilles for each selected web product, one at a time. It uses the same
        /// selection checks, progress window and 100-request pause as the price update.
        /// </summary>
        private async void btcategory_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate info = new infoproduittoupdate();
            ProduitService produitService = new ProduitService();
            var sw = new Stopwatch();
            try
            {
                var sm = new MainResponseModel();
                if (SelectedType.typeid != (int)typeadd.Product)
                {
                    return;
                }
                List<vproduitsweb> vproduitswebl = ((gridControl.SelectedItems as ObservableCollection<object>)?.Select(x => x as vproduitsweb)).ToList();
                var observableCollection = vproduitswebl;
                vproduitswebl = observableCollection != null ? observableCollection.Where(x => x.webid > 0).ToList() : null;
                if (vproduitswebl == null || !vproduitswebl.Any())
                {
                    DXMessageBox.Show("Veuillez selectionnez des produits web ");
                    return;
                }
                var distproddid = vproduitswebl.Select(x => x.produitid).Distinct().ToList();
                myindicator = new productupdateIndicator(vproduitswebl.Count);
                myindicator.Show();
                totalproductadded = 0;
                int requestCounter = 0;
                foreach (var pp in vproduitswebl)
                {
                    // Each call is awaited, so products are handled one by one and the first
                    // exception stops the rest through the catch.
                    await updatesousfamilles(pp);
                    requestCounter++;
                    if (requestCounter % 100 == 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        requestCounter = 0;
                    }
                    RaisePropertyChanged(nameof(totalproductadded));
                    myindicator.UpdateProgress(totalproductadded);
                    totalproductadded = totalproductadded + 1;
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
        /// Returns the id of the first image in the product's media, among the first 100, whose alt
        /// text or file name contains colorName, ignoring case. It returns null when nothing
        /// matches or when any step throws.
        /// </summary>
        public async Task<string?> GetMediaIdByColorAsync(string productId, string colorName)
        {
            try
            {
                using var client = new HttpClient { BaseAddress = new Uri(shopUrl) };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);

                // productId goes in as a GraphQL variable of type ID, so it must be the product's
                // full Shopify id. The variants lookup returns that form.
                var query = new
                {
                    query = @"
    query getProductMedia($id: ID!) {
      product(id: $id) {
        media(first: 100) {
          edges {
            node {
              ... on MediaImage {
                id
                alt
                image {
                  originalSrc
                }
              }
            }
          }
        }
      }
    }",
                    variables = new { id = productId }
                };

                var content = new StringContent(JsonSerializer.Serialize(query), Encoding.UTF8, "application/json");
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await client.PostAsync("", content);
                var result = await response.Content.ReadAsStringAsync();

                using var doc = JsonDocument.Parse(result);
                // A response without data.product, for example an error reply or an unknown id,
                // makes GetProperty throw, and the method returns null.
                var edges = doc.RootElement.GetProperty("data").GetProperty("product").GetProperty("media").GetProperty("edges");

                foreach (var edge in edges.EnumerateArray())
                {
                    var node = edge.GetProperty("node");
                    var alt = node.GetProperty("alt").GetString() ?? "";
                    var originalSrc = node.GetProperty("image").GetProperty("originalSrc").GetString() ?? "";

                    // For example, colorName "Rouge" matches alt "Chaise rouge" or the file
                    // chaise-ROUGE.jpg taken from the image URL. Only the file name counts, not
                    // the rest of the path.
                    if (alt.Contains(colorName, StringComparison.OrdinalIgnoreCase) ||
                    Path.GetFileName(originalSrc).Contains(colorName, StringComparison.OrdinalIgnoreCase))
                    {
                        return node.GetProperty("id").GetString(); // RETURN DIRECT !
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }


        /// <summary>
        /// Looks up the first product with a barcode that starts with skuBase. It returns one tuple
        /// per variant, up to 100, holding the product id, the variant id, the value of the
        /// "couleur" option, the sku and the barcode. On any failure it returns null.
        /// </summary>
        public async Task<List<(string ProductId, string VariantId, string ColorOption, string Sku, string barcode)>> GetProductVariantsbyskuAsync(string skuBase)
        {
            try
            {
                var query13 = @"
    {
      products(first: 1, query: " + JsonSerializer.Serialize("barcode:" + skuBase + "*") + @") {
        edges {
          node {
            id
            variants(first: 100) {
              edges {
                node {
                  id
                  sku
                  barcode
                  selectedOptions {
                    name
                    value
                  }
                }
              }
            }
          }
        }
      }
    }";


                using var client = new HttpClient { BaseAddress = new Uri(shopUrl ?? "") };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var content = new StringContent(JsonSerializer.Serialize(new { query = query13 }), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("", content);
                var responseBody = await response.Content.ReadAsStringAsync();

                using var document = JsonDocument.Parse(responseBody);

                // Only the first product is read. When none is found, FirstOrDefault returns a
                // default JsonElement, GetProperty throws and the caller gets null.
                var node = document.RootElement
                    .GetProperty("data")
                    .GetProperty("products")
                    .GetProperty("edges")
                    .EnumerateArray()
                    .FirstOrDefault()
                    .GetProperty("node");

                var productId = node.GetProperty("id").GetString();
                var result = new List<(string, string, string, string, string)>();

                var variants = node.GetProperty("variants").GetProperty("edges");

                foreach (var edge in variants.EnumerateArray())
                {
                    var variantNode = edge.GetProperty("node");
                    var variantId = variantNode.GetProperty("id").GetString();
                    var sku = variantNode.GetProperty("sku").GetString();
                    var barcode = variantNode.GetProperty("barcode").GetString();

                    // The option name is compared in lower case, so "Couleur" also matches. If one
                    // variant has no such option, the lookup throws and the whole method returns
                    // null, not a partial list.
                    var colorOption = variantNode
                        .GetProperty("selectedOptions")
                        .EnumerateArray()
                        .FirstOrDefault(opt => opt.GetProperty("name").GetString()?.ToLower() == "couleur")
                        .GetProperty("value").GetString();

                    result.Add((productId, variantId, colorOption, sku, barcode));
                }

                return result;
            }
            catch (Exception ex)
            {
            }
            return null;
        }




        /// <summary>
        /// For each distinct colour of the product found from produitcode, it finds a matching
        /// image and attaches that image to every variant of the colour. Results and userErrors are
        /// not read, so a rejected call goes unnoticed.
        /// </summary>
        public async Task AssociateMediaToVariantsAsync(string produitcode)
        {
            try
            {
                // For example, produitcode "A12" searches for barcodes that begin with "A12-".
                var skuBase = produitcode + "-";
                var variants = await GetProductVariantsbyskuAsync(skuBase);
                if (variants == null || variants.Count == 0) return;

                // All tuples come from one product, so the first one's ProductId stands for them
                // all.
                var productId = variants.FirstOrDefault().ProductId;
                var couleurs = variants.Select(x => x.ColorOption).Distinct().ToList();

                using var client = new HttpClient { BaseAddress = new Uri(shopUrl) };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                foreach (var colorname in couleurs)
                {
                    var variantIds = variants.Where(x => x.ColorOption == colorname).Select(x => x.VariantId).ToList();

                    if (variantIds == null || variantIds.Count == 0) continue;

                    // A colour with no matching image is skipped. Its variants stay unchanged.
                    var mediaId = await GetMediaIdByColorAsync(productId, colorname);
                    if (mediaId == null) continue;
                    // One productVariantAppendMedia request is sent for each variant, with that
                    // variant's id and the single media id.
                    foreach (var variantId in variantIds)
                    {
                        var mutation = @"
mutation ($variantMedia: [ProductVariantAppendMediaInput!]!) {
  productVariantAppendMedia(productId: """ + productId + @""", variantMedia: $variantMedia) {
    product {
      id
    }
    productVariants {
      media(first: 10) {
        edges {
          node {
            mediaContentType
            preview {
              image {
                url
              }
            }
          }
        }
      }
    }
    userErrors {
      code
      field
      message
    }
  }
}";

                        var variables = new
                        {
                            variantMedia = new[]
                            {
                        new
                        {
                            mediaIds = new[] { mediaId },
                            variantId = variantId
                        }
                    }
                        };

                        var content = new StringContent(JsonSerializer.Serialize(new { query = mutation, variables }), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync("", content);
                        await response.Content.ReadAsStringAsync();

                    }
                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Reads the id of the first custom collection whose title matches collectionName, using
        /// the REST endpoint. It returns null on a non-success status, when nothing is found, or on
        /// any exception. Because it is static, shopifyDomain, shopifyversion and accessToken must
        /// be static members.
        /// </summary>
        private static async Task<long?> GetCollectionId(string collectionName)
        {
            try
            {
                var client = new HttpClient
                {
                    BaseAddress = new Uri($"https://{shopifyDomain}/admin/api/{shopifyversion}/")
                };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The title is URL-escaped, so names that contain spaces or an ampersand stay one
                // query parameter.
                var response = await client.GetAsync($"custom_collections.json?title={Uri.EscapeDataString(collectionName)}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var doc = JsonDocument.Parse(json);
                    var collections = doc.RootElement.GetProperty("custom_collections");
                    if (collections.GetArrayLength() > 0)
                    {
                        return collections[0].GetProperty("id").GetInt64();
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Creates a custom collection with the given title through the REST endpoint and returns
        /// its new numeric id. It returns null on failure.
        /// </summary>
        private static async Task<long?> CreateCollectionAsync(string title)
        {
            try
            {
                var json = JsonSerializer.Serialize(new
                {
                    custom_collection = new { title }
                });

                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var client = new HttpClient { BaseAddress = new Uri($"https://{shopifyDomain}/admin/api/{shopifyversion}/") };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var response = await client.PostAsync("custom_collections.json", content);
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status is written to the console and gives null, without
                    // reading the body.
                    Console.WriteLine("Erreur HTTP : " + response.StatusCode);
                    return null;
                }


                var result = await response.Content.ReadAsStringAsync();
                var doc = JsonDocument.Parse(result);
                var customCollection = doc.RootElement
                    .GetProperty("custom_collection")
                    .GetProperty("id");

                return customCollection.GetInt64();
            }
            catch (Exception ex)
            {

            }
            return null; // Retournez null en cas d'erreur
        }

        /// <summary>
        /// Replaces the HTML description of the product found from produitcode with the text "SKU:
        /// " followed by newsku. The response is parsed but not checked for userErrors.
        /// </summary>
        public async Task updatedescription(string produitcode, string newsku)
        {
            try
            {
                var skuBase = produitcode + "-";
                var variants = await GetProductVariantsbyskuAsync(skuBase);
                if (variants == null || variants.Count == 0) return;

                var productId = variants.FirstOrDefault().ProductId;
                var couleurs = variants.Select(x => x.ColorOption).Distinct().ToList();

                using var client = new HttpClient { BaseAddress = new Uri(shopUrl) };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var mutation = @"
mutation productUpdate($input: ProductInput!) {
  productUpdate(input: $input) {
    product {
      id
      descriptionHtml
    }
    userErrors {
      field
      message
    }
  }
}";
                var variables = new
                {
                    input = new
                    {
                        id = productId,
                        descriptionHtml = $"SKU: {newsku}"
                    }
                };

                var requestBody = new
                {
                    query = mutation,
                    variables
                };
                // The body is built with Newtonsoft's JObject, while the other helpers use
                // System.Text.Json. Both produce the same query and variables shape.
                var jsonToPost = JObject.FromObject(requestBody);
                var content = new StringContent(jsonToPost.ToString(), Encoding.UTF8, "application/json");

                var response = await client.PostAsync("", content);
                var result = await response.Content.ReadAsStringAsync();

                var resultData = JObject.Parse(result);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends one batched GraphQL document that updates every variant of the product found from
        /// produitcode. Each variant keeps its current barcode and gets newsku as its sku.
        /// </summary>
        public async Task updatebarcode(string produitcode, string newsku)
        {
            try
            {
                var skuBase = produitcode + "-";
                var variants = await GetProductVariantsbyskuAsync(skuBase);
                if (variants == null || variants.Count == 0) return;

                var productId = variants.FirstOrDefault().ProductId;
                var couleurs = variants.Select(x => x.ColorOption).Distinct().ToList();

                using var client = new HttpClient { BaseAddress = new Uri(shopUrl) };
                client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // All updates go in one mutation, one field each, so a single request covers every
                // variant and each needs its own alias.
                var mutationBuilder = new StringBuilder("mutation {\n");

                int variantIndex = 0;
                foreach (var (_, variantId, color, _,barcode) in variants)
                {
                    variantIndex++;
                    // Aliases only need to be distinct within the document. With three variants
                    // they come out as variant2, variant3 and variant4.
                    var alias = $"variant{variantIndex+1}";

                    mutationBuilder.AppendLine($@"
  {alias}: productVariantUpdate(input: {{
    id: ""{variantId}"",
    barcode: {JsonSerializer.Serialize(barcode ?? string.Empty)}
    sku:{JsonSerializer.Serialize(newsku ?? string.Empty)}
  }}) {{
    productVariant {{ id barcode }}
    userErrors {{ field message }}
  }}");
                }

                mutationBuilder.AppendLine("}");

                var requestBody = new
                {
                    query = mutationBuilder.ToString()
                };

                var content = new StringContent(JsonSerializer.Serialize(requestBody), Encoding.UTF8, "application/json");
                // Passing shopUrl as an absolute URI makes HttpClient ignore BaseAddress, and the
                // request goes to the same endpoint.
                var response = await client.PostAsync(shopUrl, content);
                var result = await response.Content.ReadAsStringAsync();

            }
            catch (Exception ex)
            {
            }
        }


    }
}
