/*
 * Wraps the PUT routes of a remote web API for product and stock operations: listing stock and
 * movements, refreshing products, pushing products, prices, stock, attributes and images to the
 * web, and checking sizes, colours, categories and subcategories. Each public method builds its
 * address from mydbinit.UrlwebApi plus a fixed route, sends a PUT with either no content or its
 * argument serialized to JSON by Newtonsoft, and maps the reply onto a MainResponseModel. The
 * methods share no state and each call opens and disposes its own HttpClient, so they can be
 * called in any order or at the same time. Failures come back in ErrorMessage instead of being
 * thrown, so callers must inspect that property on every result.
 */
using Galvalia.Model;
using Galvalia.Views;
using MailKit;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net;
using System.Net.Mail;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Galvalia.Services
{
    /// <summary>
    /// No fields or constructor are declared, so an instance carries nothing from one call to the
    /// next and the implicit parameterless constructor is all a caller needs. Every method is async
    /// and hands its whole outcome back through the returned MainResponseModel.
    /// </summary>
    public class ProduitService
   {


        
        /// <summary>
        /// Sends the filter as a JSON body in a PUT to the stock route /api/stock/Getetatdestock
        /// and returns the server's MainResponseModel, or an otherwise empty one whose ErrorMessage
        /// describes the failure. It is the only method here that changes the client timeout.
        /// </summary>
        public async Task<MainResponseModel> Getetatdestock(filterproduit filter)
        {
            // The model is created before the try so that the catch block always has an object to
            // write ErrorMessage into. If the server answers with a success code other than 200,
            // this untouched instance is what the caller receives.
            var returnResponse = new MainResponseModel();
            try
            {
                // A new HttpClient is created and disposed for this single request, so a timeout
                // or header set on it cannot leak into any other method. The using block also
                // disposes the client when an exception escapes to the catch.
                using (HttpClient client = new HttpClient())
                {

                    // The route is joined to mydbinit.UrlwebApi by plain string concatenation,
                    // with no slash added or removed, so the base value must not end with a slash
                    // or the address gets a double separator. A base that does not form a valid
                    // absolute URI makes PutAsync throw, and the catch reports it.
                    var fullUri = mydbinit.UrlwebApi + "/api/stock/Getetatdestock";
                    // Raises the limit from HttpClient's default of 100 seconds to 200 seconds. A
                    // request still running after 200 seconds is cancelled with a
                    // TaskCanceledException, which the catch below turns into ErrorMessage like
                    // any other failure.
                    client.Timeout = TimeSpan.FromSeconds(200);

                    // The filter is serialized by JsonConvert into the request body; a null filter
                    // becomes the JSON literal null rather than an empty body.
                    var json = JsonConvert.SerializeObject(filter);
                    // The body travels in a PUT, with the content type header set to
                    // application/json; charset=utf-8 by the StringContent constructor.
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    // Only 200 is read. Other success statuses (201 or 204) return the fresh empty
                    // model, while error statuses (400, 404, 500 and the like) set ErrorMessage
                    // to the status code and reason.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        // The parsed object replaces the instance made at the start, so any
                        // property absent from the JSON keeps its type default. A body consisting
                        // of the JSON literal null makes the method return null, and malformed
                        // JSON throws a serialization exception that the catch stores in
                        // ErrorMessage.
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        // For example, a 404 reply with the reason Not Found gives ErrorMessage
                        // "404 Not Found"; the cast to int is what turns the enum into its numeric
                        // code instead of its name.
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches everything raised inside the try: network failures, timeouts, an invalid
                // address and JSON errors. Only the message text is kept, the exception type and
                // stack are dropped, and the method still completes normally with the model.
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Same request pattern as Getetatdestock but aimed at the product route
        /// /api/produit/Getmvtsproduits. It keeps HttpClient's default 100 second timeout, so a
        /// slow query here fails with a cancellation sooner than the stock listing does.
        /// </summary>
        public async Task<MainResponseModel> Getmvtsproduits(filterproduit filter)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/Getmvtsproduits";


                    // The filter goes in the body exactly as in Getetatdestock; the two methods
                    // accept the same filterproduit type and differ only in route and timeout.
                    var json = JsonConvert.SerializeObject(filter);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Triggers /api/Stock/alimenter-stock-manuel without any input from the caller, so all the
        /// data it works on must already be on the server side. The reply is mapped onto
        /// MainResponseModel in the same way as the other methods.
        /// </summary>
        public async Task<MainResponseModel> AlimenterStockManuel()
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/Stock/alimenter-stock-manuel";


                    // Passing null as the content sends a PUT with no body and no content type
                    // header; HttpClient accepts null content here.
                    var response = await client.PutAsync(fullUri, null);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Parameterless overload: a bodyless PUT to /api/produit/UpdateProdduits. The compiler
        /// chooses it over the overload below solely because no argument is supplied.
        /// </summary>
        public async Task<MainResponseModel> UpdateProdduits()
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateProdduits";



                    // No content is sent, so the server receives only the route and decides on its
                    // own what to update.
                    var response = await client.PutAsync(fullUri, null);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Overload taking an infoproduittoupdate: the object is sent as JSON to
        /// /api/produit/UpdateProdduit2s, a different route from the parameterless overload, so the
        /// two overloads reach separate server actions despite sharing a name.
        /// </summary>
        public async Task<MainResponseModel> UpdateProdduits(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    // The route text differs from the method name; changing either overload's
                    // route affects only that overload.
                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateProdduit2s";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Bodyless PUT to /api/produit/Envoyerproduitstoweb; the method takes no input, so the set
        /// of products sent is chosen entirely by the server.
        /// </summary>
        public async Task<MainResponseModel> Envoyerproduitstoweb()
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/Envoyerproduitstoweb";



                    var response = await client.PutAsync(fullUri, null);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }


        /// <summary>
        /// Sends one produit, serialized to JSON, to /api/produit/Envoyerproduitsweb. The route
        /// text differs from both the method name and the bodyless Envoyerproduitstoweb above, so
        /// the single-item and bulk methods reach distinct server actions.
        /// </summary>
        public async Task<MainResponseModel> Envoyerproduittoweb(produit item)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/Envoyerproduitsweb";
                    // A null item is serialized as the literal null and still sent, so callers
                    // that must not send an empty product need to check before calling.
                    var json = JsonConvert.SerializeObject(item);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts an infoproduittoupdate to /api/produit/UpdateProduitwebshopify. Many methods below
        /// take this same type; the server action is chosen only by the route, so the caller
        /// selects the operation by picking the method and may send the same object to several of
        /// them.
        /// </summary>
        public async Task<MainResponseModel> UpdateProduitwebshopify(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateProduitwebshopify";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }


        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateProduitweb; request and response
        /// handling are identical to UpdateProduitwebshopify, only the route differs.
        /// </summary>
        public async Task<MainResponseModel> UpdateProduitweb(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateProduitweb";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStockProduitweb; its bodyless
        /// counterpart is UpdateStockProduitweb2 further down, which uses its own route.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockProduitweb(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockProduitweb";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdatePrixbyparentid.
        /// </summary>
        public async Task<MainResponseModel> UpdatePrixbyparentid(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdatePrixbyparentid";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }


        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStockPrixbyparentid, a separate
        /// route from the price-only and stock-only parent id methods around it.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockPrixbyparentid(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockPrixbyparentid";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStock2webbyparentid; the next
        /// method, UpdateStockwebbyparentid, differs only in the route it calls.
        /// </summary>
        public async Task<MainResponseModel> UpdateStock2webbyparentid(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStock2webbyparentid";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStockwebbyparentid.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockwebbyparentid(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockwebbyparentid";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStockPrixVariations.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockPrixVariations(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockPrixVariations";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts the infoproduittoupdate to /api/produit/UpdateStockVariations, the stock-only
        /// sibling of UpdateStockPrixVariations.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockVariations(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockVariations";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Bodyless PUT to /api/produit/UpdateStockProduitweb2; unlike UpdateStockProduitweb it
        /// takes no argument, so nothing from the client selects the products.
        /// </summary>
        public async Task<MainResponseModel> UpdateStockProduitweb2()
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/UpdateStockProduitweb2";



                    var response = await client.PutAsync(fullUri, null);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Sends a codesoldepromo object as JSON to /api/produit/Updatepromo; the route omits the
        /// Web suffix of the method name.
        /// </summary>
        public async Task<MainResponseModel> UpdatepromoWeb(codesoldepromo mycodesoldepromo)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/Updatepromo";
                    var json = JsonConvert.SerializeObject(mycodesoldepromo);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }


        /// <summary>
        /// Accepts any object and sends whatever JsonConvert makes of it to
        /// /api/produit/verificationtaille. Because the parameter is object, the compiler checks
        /// nothing about its shape: a list is sent as a JSON array, a single object as a JSON
        /// object, and a mismatch only shows up in the server's reply or in ErrorMessage.
        /// </summary>
        public async Task<MainResponseModel> verificationtaille(object listtaille)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/verificationtaille";
                    // Serialization uses the runtime type of the argument, so passing a derived or
                    // anonymous type sends all of its public properties.
                    var json = JsonConvert.SerializeObject(listtaille);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Same as verificationtaille, with the route /api/produit/verificationcouleur; the
        /// argument is again untyped and sent as its runtime JSON form.
        /// </summary>
        public async Task<MainResponseModel> verificationcouleur(object listcouleur)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/verificationcouleur";
                    var json = JsonConvert.SerializeObject(listcouleur);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Same pattern with the route /api/produit/verificationcategory.
        /// </summary>
        public async Task<MainResponseModel> verificationcategory(object listcategory)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/verificationcategory";
                    var json = JsonConvert.SerializeObject(listcategory);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Same pattern with the route /api/produit/verificationsubcategory; the four verification
        /// methods differ only in route.
        /// </summary>
        public async Task<MainResponseModel> verificationsubcategory(object listsubcategory)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/verificationsubcategory";
                    var json = JsonConvert.SerializeObject(listsubcategory);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }

        /// <summary>
        /// Posts an infoproduittoupdate as JSON to /api/produit/Envoyerattrebutestoweb, handling
        /// the reply like the other update methods.
        /// </summary>
        public async Task<MainResponseModel> Envoyerattrebutestoweb(infoproduittoupdate info)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var fullUri = mydbinit.UrlwebApi + "/api/produit/Envoyerattrebutestoweb";
                    var json = JsonConvert.SerializeObject(info);
                    var response = await client.PutAsync(fullUri, new StringContent(json, Encoding.UTF8, "application/json"));

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
        /// <summary>
        /// Asks the server to refresh images for one product, identified only by produitid in the
        /// route; no body is sent.
        /// </summary>
        public async Task<MainResponseModel> UpdateImageweb(long produitid)
        {
            var returnResponse = new MainResponseModel();
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    // The id is interpolated into the last path segment, so a produitid of 42
                    // gives a route ending in /api/produit/UpdateImageweb/42; a zero or negative
                    // id is sent as is, with no check here.
                    var fullUri = $"{mydbinit.UrlwebApi}/api/produit/UpdateImageweb/{produitid}";
                    var response = await client.PutAsync(fullUri, null);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        returnResponse = JsonConvert.DeserializeObject<MainResponseModel>(jsonContent);

                    }
                    else if (!response.IsSuccessStatusCode)
                    {
                        returnResponse.ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }

                }
            }
            catch (Exception ex)
            {
                returnResponse.ErrorMessage = ex.Message;
            }
            return returnResponse;
        }
    }
}
