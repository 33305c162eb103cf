/*
 * Uploads local image files to a Shopify store through the GraphQL Admin API and attaches them to
 * products and variants. Each upload follows the staged-upload pattern: a stagedUploadsCreate
 * mutation returns a target url, form parameters and a resourceUrl; the bytes are posted as
 * multipart form data to that url; the resourceUrl is then given to productCreateMedia as
 * originalSource. UploadAllImagesAsync drives the full path: it reads the product's variants with
 * their colour option, uploads each colour's images through UploadLocalImageToShopify, creates
 * product media, and links each main image's media to the variants of that colour. GraphQL
 * requests mostly go through the shared _client, which carries the access-token header, while file
 * posts use separate clients. Apart from the constructor, AttachImageToProductAsync and
 * UploadAllImagesAsync, every method catches exceptions and returns null, false or nothing
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Galvalia.Views
{
    public class ShopifyImageUploader
    {
        /// <summary>
        /// Shared by the GraphQL calls of every method except TesterUploadLocalImageToShopify; the
        /// multipart posts to staged targets never go through it.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string _shopUrl;
        /// <summary>
        /// Kept as a field so TesterUploadLocalImageToShopify can add the same header to the
        /// separate client it builds.
        /// </summary>
        private readonly string _accessToken;

        public ShopifyImageUploader(string shopUrl, string accessToken)
        {
            _shopUrl = shopUrl;
            _accessToken = accessToken;
            _client = new HttpClient();
            // Later requests post to the empty relative path, which resolves to this base address
            // itself, so shopUrl has to be the complete GraphQL endpoint and not just the shop
            // root.
            _client.BaseAddress = new Uri(_shopUrl ?? "");
            // Put in the default headers so every request made through _client carries the token
            // without setting it per call.
            _client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", _accessToken);
        }
        /// <summary>
        /// Runs the staged upload with its own client posting to the absolute shop URL and returns
        /// the resourceUrl. It returns null when the staged request has a failing status, when the
        /// file post fails, or when anything throws, including a reply with no data or an empty
        /// stagedTargets array.
        /// </summary>
        public async Task<string> TesterUploadLocalImageToShopify(string filePath,string productId)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                byte[] fileBytes = await File.ReadAllBytesAsync(filePath);

                var gqlInput = new
                {
                    query = @"
                    mutation stagedUploadsCreate($input: [StagedUploadInput!]!) {
                        stagedUploadsCreate(input: $input) {
                            stagedTargets {
                                url
                                resourceUrl
                                parameters {
                                    name
                                    value
                                }
                            }
                            userErrors {
                                field
                                message
                            }
                        }
                    }",
                    variables = new
                    {
                        input = new[]
                        {
                            new {
                                // Every file is declared as image/jpeg with resource IMAGE,
                                // whatever its real format; fileSize is the byte count as a
                                // string, so a 2048-byte file sends "2048".
                                filename = fileName,
                                mimeType = "image/jpeg",
                                resource = "IMAGE",
                                fileSize = fileBytes.Length.ToString()
                            }
                        }
                    }
                };

                // This client has no BaseAddress, so the POST below needs _shopUrl as an absolute
                // URI and the token header has to be added again here.
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-Shopify-Access-Token", _accessToken);

                    var json = JsonSerializer.Serialize(gqlInput);
                    var response = await client.PostAsync(_shopUrl, new StringContent(json, Encoding.UTF8, "application/json"));
                    var responseText = await response.Content.ReadAsStringAsync();

                    // Only the HTTP status is checked; a successful status whose body carries
                    // GraphQL userErrors goes on to the parse below.
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Error: " + responseText);
                        return null;
                    }

                    using (var doc = JsonDocument.Parse(responseText))
                    {
                        // Takes the first staged target; if data or stagedTargets is missing or
                        // the array is empty, the lookup throws and the outer catch turns it into
                        // null.
                        var target = doc.RootElement
                            .GetProperty("data")
                            .GetProperty("stagedUploadsCreate")
                            .GetProperty("stagedTargets")[0];

                        string uploadUrl = target.GetProperty("url").GetString();

                        // Each returned parameter becomes a plain form field under its own name,
                        // added in the order Shopify returned them and before the file part.
                        var form = new MultipartFormDataContent();
                        foreach (var param in target.GetProperty("parameters").EnumerateArray())
                        {
                            form.Add(new StringContent(param.GetProperty("value").GetString()), param.GetProperty("name").GetString());
                        }

                        // The file part goes in under the field name "file" with the original file
                        // name; this path sets no content type on it.
                        form.Add(new ByteArrayContent(fileBytes), "file", fileName);

                        // The file post goes to the staged url through another separate client
                        // that carries no access-token header.
                        var uploadResponse = await new HttpClient().PostAsync(uploadUrl, form);
                        string uploadResult = await uploadResponse.Content.ReadAsStringAsync();


                        if (uploadResponse.IsSuccessStatusCode)
                        {
                            // The caller gets resourceUrl rather than the upload url, since
                            // resourceUrl is the value productCreateMedia later takes as
                            // originalSource.
                            return target.GetProperty("resourceUrl").GetString();
                        }
                        else
                        {
                            Console.WriteLine("Error during file upload: " + uploadResult);
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occurred: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Uploads an image to Shopify and returns the image URL.
        /// </summary>
        /// <param name="filePath">The file path of the image to upload.</param>
        /// <returns>The URL of the uploaded image.</returns>
        public async Task<string> TesterUploadImageToShopifyAsync(string filePath)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                var fileBytes = await File.ReadAllBytesAsync(filePath);
                // The byte count is turned into a string here because the staged-upload input
                // sends fileSize as text.
                var fileSize = fileBytes.Length.ToString();

                // Step 1: Create staged upload
                var query = new
                {
                    query = @"
mutation stagedUploadsCreate($input: [StagedUploadInput!]!) {
  stagedUploadsCreate(input: $input) {
    stagedTargets {
      url
      resourceUrl
      parameters {
        name
        value
      }
    }
    userErrors {
      field
      message
    }
  }
}",
                    variables = new
                    {
                        input = new[]
                        {
                            new {
                                filename = fileName,
                                mimeType = "image/jpeg",
                                resource = "IMAGE",
                                fileSize = fileSize
                            }
                        }
                    }
                };

                var stagedRequest = new StringContent(JsonSerializer.Serialize(query), Encoding.UTF8, "application/json");
                // Posting to the empty path sends the mutation to _client's base address with the
                // token header.
                var stagedResponse = await _client.PostAsync("", stagedRequest);
                var stagedResultJson = await stagedResponse.Content.ReadAsStringAsync();

                // The elements read below are valid only while this document is undisposed, and
                // using var keeps it alive until the method returns.
                using var doc = JsonDocument.Parse(stagedResultJson);
                // Neither the status nor a GraphQL errors member is checked first; a reply without
                // data throws here and ends in the silent null return.
                var target = doc
                    .RootElement.GetProperty("data")
                    .GetProperty("stagedUploadsCreate")
                    .GetProperty("stagedTargets")[0];

                var uploadUrl = target.GetProperty("url").GetString();
                var resourceUrl = target.GetProperty("resourceUrl").GetString();
                // ToDictionary throws on a repeated parameter name, which also ends in the silent
                // null return; the other upload paths overwrite duplicates instead.
                var parameters = target.GetProperty("parameters").EnumerateArray()
                    .ToDictionary(p => p.GetProperty("name").GetString(), p => p.GetProperty("value").GetString());

                // Step 2: Upload file to returned URL
                using (var client = new HttpClient())
                {
                    using (var form = new MultipartFormDataContent())
                    {
                        // Ajouter les paramètres obtenus de Shopify
                        foreach (var param in parameters)
                        {
                            form.Add(new StringContent(param.Value), param.Key);
                        }

                        // Ajouter le fichier
                        var fileContent = new ByteArrayContent(fileBytes);
                        // The part is labelled image/jpeg regardless of the file's real format,
                        // matching the mimeType declared in the staged request.
                        fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("image/jpeg");
                        form.Add(fileContent, "file", fileName);

                        var postResponse = await client.PostAsync(uploadUrl, form);
                        var postResult = await postResponse.Content.ReadAsStringAsync();

                        // A failed post logs Shopify's body and returns null, so the staged
                        // resourceUrl is never handed back.
                        if (!postResponse.IsSuccessStatusCode)
                        {
                            Console.WriteLine("UPLOAD FAILED:");
                            Console.WriteLine(postResult);
                            return null;
                        }

                        return resourceUrl;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached only after an exception, which the empty catch discards without logging, so
            // the caller cannot tell a missing file from a network or parse failure.
            return null;
        }

        /// <summary>
        /// Uploads each colour's main image, attaches it to the product and links it to that
        /// colour's variants, then uploads and attaches the colour's other images. Any exception
        /// stops the remaining uploads and is passed on to the caller.
        /// </summary>
        public async Task UploadAllImagesAsync(string productId, List<ProductColor> colors, IProgress<int> progress = null)
        {
            try
            {
                // One step per colour for its main image plus one per extra image; two colours
                // with 2 and 1 extra images give 3 + 2 = 5 steps.
                int totalSteps = colors.Sum(c => 1 + c.Images.Count);
                // Advanced after each main-image slot and after each extra image whose file
                // exists, then turned into a percentage of totalSteps.
                int currentStep = 0;

                // Returns null when the variant query throws; an empty list then stands in, so
                // images are still uploaded but no variant is linked.
                var variants = await GetProductVariantsAsync(productId);
                variants ??= new List<(string variantId, string color)>();

                foreach (var color in colors)
                {
                    if (color.MainImage != null)
                    {
                        var mainImage = color.MainImage;
                        // A main image with a blank path or a missing file is skipped without an
                        // upload, but its step is still counted below.
                        if (!string.IsNullOrWhiteSpace(mainImage.Path) && File.Exists(mainImage.Path))
                        {
                            // UploadLocalImageToShopify returns null on any failure, and then
                            // neither product media nor variant links are created for this image.
                            var resourceUrl = await UploadLocalImageToShopify(mainImage.Path, productId);
                            if (resourceUrl != null)
                            {
                                // The media id is needed for the variant links; it is null when
                                // the first media entry is not an image or when the call fails.
                                var mediaId = await AttachImageToProductAndGetMediaIdAsync(productId, resourceUrl);

                                if (mediaId != null)
                                {
                                    // Matches by exact, case-sensitive equality between ColorName
                                    // and each variant's Couleur option value; a colour without a
                                    // matching variant leaves the image attached to the product
                                    // only.
                                    var variantsOfThisColor = variants.Where(v => v.color == color.ColorName).ToList();

                                    foreach (var (variantId, _) in variantsOfThisColor)
                                    {
                                        // Links are awaited one at a time; a failure inside
                                        // AttachImageToVariantAsync is swallowed there and does
                                        // not stop the loop.
                                        await AttachImageToVariantAsync(variantId, mediaId);
                                    }
                                }
                            }
                        }
                    }

                    currentStep++;
                    // Integer percentage: with 5 steps the first report is 1 * 100 / 5 = 20, then
                    // 40 and so on. An empty colour list never reaches this line, so a zero total
                    // is never divided by.
                    progress?.Report(currentStep * 100 / totalSteps);

                    foreach (var img in color.Images)
                    {
                        // Extra images are checked only for file existence; a missing file is
                        // skipped without advancing currentStep, so the last report then stays
                        // under 100.
                        if (File.Exists(img.Path))
                        {
                            var resourceUrl = await UploadLocalImageToShopify(img.Path, productId);
                            if (resourceUrl != null)
                            {
                                // The returned media id is ignored, so extra images are attached
                                // to the product and never linked to variants.
                                await AttachImageToProductAndGetMediaIdAsync(productId, resourceUrl);
                            }
                            currentStep++;
                            progress?.Report(currentStep * 100 / totalSteps);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates one product media entry from a resourceUrl. It logs each message and returns
        /// false when mediaUserErrors is non-empty. With no try block, network, parse and
        /// missing-data errors reach the caller.
        /// </summary>
        public async Task<bool> AttachImageToProductAsync(string productId, string resourceUrl)
        {
            var mediaCreateInput = new
            {
                query = @"
mutation productCreateMedia($productId: ID!, $media: [CreateMediaInput!]!) {
  productCreateMedia(productId: $productId, media: $media) {
    media {
      mediaContentType
      alt
      ... on MediaImage {
        id
        image {
          originalSrc
        }
      }
    }
    mediaUserErrors {
      field
      message
    }
  }
}",
                variables = new
                {
                    productId = productId,
                    media = new[]
                    {
                        new
                        {
                            // Every image created through this method gets the same fixed alt
                            // text.
                            alt = "Image produit",
                            originalSource = resourceUrl,
                            mediaContentType = "IMAGE"
                        }
                    }
                }
            };

            var json = JsonSerializer.Serialize(mediaCreateInput);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _client.PostAsync("", content);
            var result = await response.Content.ReadAsStringAsync();

            using var doc = JsonDocument.Parse(result);
            // Assumes data.productCreateMedia is present; a reply with only a top-level errors
            // member makes GetProperty throw to the caller.
            var mediaErrors = doc.RootElement
                .GetProperty("data").GetProperty("productCreateMedia")
                .GetProperty("mediaUserErrors");

            if (mediaErrors.GetArrayLength() > 0)
            {
                foreach (var error in mediaErrors.EnumerateArray())
                {
                    var message = error.GetProperty("message").GetString();
                    Console.WriteLine("Erreur Shopify: " + message);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the staged request, the multipart post via the private three-argument
        /// UploadImageToShopifyAsync, then productCreateMedia, strictly in this order because each
        /// step needs the previous step's url. Returns false if the file post fails or anything
        /// throws.
        /// </summary>
        public async Task<bool> UploadImageAndAttachToProductAsync(string filePath, string productId)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                byte[] fileBytes = await File.ReadAllBytesAsync(filePath);

                // 1. Demander une URL d'upload à Shopify
                var stagedUploadQuery = new
                {
                    query = @"
mutation stagedUploadsCreate($input: [StagedUploadInput!]!) {
  stagedUploadsCreate(input: $input) {
    stagedTargets {
      url
      resourceUrl
      parameters {
        name
        value
      }
    }
    userErrors {
      field
      message
    }
  }
}",
                    variables = new
                    {
                        input = new[]
                        {
                    new {
                        filename = fileName,
                        mimeType = "image/jpeg",
                        resource = "IMAGE",
                        fileSize = fileBytes.Length.ToString()
                    }
                }
                    }
                };

                var stagedRequest = new StringContent(JsonSerializer.Serialize(stagedUploadQuery), Encoding.UTF8, "application/json");
                var stagedResponse = await _client.PostAsync("", stagedRequest);
                var stagedResultJson = await stagedResponse.Content.ReadAsStringAsync();

                // The first target is used; a reply without data or with an empty stagedTargets
                // array throws and lands in the catch, returning false.
                var stagedTargets = JsonDocument.Parse(stagedResultJson)
                    .RootElement.GetProperty("data")
                    .GetProperty("stagedUploadsCreate")
                    .GetProperty("stagedTargets")[0];

                var uploadUrl = stagedTargets.GetProperty("url").GetString();
                var resourceUrl = stagedTargets.GetProperty("resourceUrl").GetString();

                // 2. Récupérer les paramètres (comme key, Policy, etc.)
                Dictionary<string, string> uploadParams = new();
                foreach (var param in stagedTargets.GetProperty("parameters").EnumerateArray())
                {
                    var name = param.GetProperty("name").GetString();
                    var value = param.GetProperty("value").GetString();
                    // Assigning through the indexer means a repeated parameter name keeps its last
                    // value instead of throwing.
                    uploadParams[name] = value;
                }

                // 3. Uploader l’image via HttpClient (multipart/form-data)
                bool uploadSuccess = await UploadImageToShopifyAsync(filePath, uploadUrl, uploadParams);
                if (!uploadSuccess)
                {
                    Console.WriteLine("❌ Upload image échoué.");
                    return false;
                }

                // 4. Attacher l’image au produit
                var productMedia = new
                {
                    query = @"
mutation productCreateMedia($productId: ID!, $media: [CreateMediaInput!]!) {
  productCreateMedia(productId: $productId, media: $media) {
    media {
      alt
      mediaContentType
      status
    }
    mediaUserErrors {
      field
      message
    }
  }
}",
                    variables = new
                    {
                        productId = productId,
                        media = new[]
                        {
                    new {
                        originalSource = resourceUrl,
                        mediaContentType = "IMAGE",
                        alt = Path.GetFileNameWithoutExtension(filePath)
                    }
                }
                    }
                };

                var productJson = JsonSerializer.Serialize(productMedia);
                var response = await _client.PostAsync("", new StringContent(productJson, Encoding.UTF8, "application/json"));
                var responseText = await response.Content.ReadAsStringAsync();

                Console.WriteLine("✅ productCreateMedia response:");
                Console.WriteLine(responseText);
                // True is returned once any body has been read, without checking the status or
                // mediaUserErrors; the logged body is the only sign of a rejected media entry.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erreur : " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Upload d'un fichier image vers Shopify en multipart/form-data
        /// </summary>
        /// <param name="filePath">Chemin local du fichier à uploader</param>
        /// <param name="postUrl">URL donnée par Shopify pour l'upload</param>
        /// <param name="parameters">Paramètres reçus de stagedUploadsCreate (key, Policy, X-Amz-Algorithm, etc.)</param>
        /// <returns>True si l'upload a réussi, sinon False</returns>
        private async Task<bool> UploadImageToShopifyAsync(string filePath, string postUrl, Dictionary<string, string> parameters)
        {
            try
            {
                // The thrown exception is caught just below, so a missing file ends as a logged
                // false rather than an exception for the caller.
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Image non trouvée", filePath);

                string fileName = Path.GetFileName(filePath);
                var fileBytes = await File.ReadAllBytesAsync(filePath);

                using var form = new MultipartFormDataContent();

                // Every staged parameter is added as a form field, in the dictionary's enumeration
                // order, before the file part.
                foreach (var param in parameters)
                {
                    form.Add(new StringContent(param.Value), param.Key);
                }

                var fileContent = new ByteArrayContent(fileBytes);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                form.Add(fileContent, "file", fileName);

                // A fresh client without the token header, disposed when the method returns.
                using var httpClient = new HttpClient();
                var response = await httpClient.PostAsync(postUrl, form);

                var result = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("✅ Upload réussi.");
                    return true;
                }
                else
                {
                    Console.WriteLine($"❌ Upload échoué: {response.StatusCode}");
                    Console.WriteLine(result);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Erreur lors de l'upload: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Runs the same staged flow and returns the resourceUrl, or null after logging on a failed
        /// post or any exception; it does not attach the image to any product.
        /// </summary>
        public async Task<string> UploadImageToShopifyAsync(string filePath)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                var fileBytes = await File.ReadAllBytesAsync(filePath);
                var fileSize = fileBytes.Length.ToString();

                // Step 1: Create staged upload
                var query = new
                {
                    query = @"
mutation stagedUploadsCreate($input: [StagedUploadInput!]!) {
  stagedUploadsCreate(input: $input) {
    stagedTargets {
      url
      resourceUrl
      parameters {
        name
        value
      }
    }
    userErrors {
      field
      message
    }
  }
}",
                    variables = new
                    {
                        input = new[]
                        {
                    new {
                        filename = fileName,
                        mimeType = "image/jpeg",
                        resource = "IMAGE",
                        fileSize = fileSize
                    }
                }
                    }
                };

                var stagedRequest = new StringContent(JsonSerializer.Serialize(query), Encoding.UTF8, "application/json");
                var stagedResponse = await _client.PostAsync("", stagedRequest);
                var stagedResultJson = await stagedResponse.Content.ReadAsStringAsync();

                using var doc = JsonDocument.Parse(stagedResultJson);
                var target = doc
                    .RootElement.GetProperty("data")
                    .GetProperty("stagedUploadsCreate")
                    .GetProperty("stagedTargets")[0];

                var uploadUrl = target.GetProperty("url").GetString();
                var resourceUrl = target.GetProperty("resourceUrl").GetString();
                var parameters = new Dictionary<string, string>();
                foreach (var param in target.GetProperty("parameters").EnumerateArray())
                {
                    // A repeated parameter name overwrites the earlier entry, so the last value
                    // wins.
                    parameters[param.GetProperty("name").GetString()] = param.GetProperty("value").GetString();
                }

                using (var uploadClient = new HttpClient())
                {
                    using (var form = new MultipartFormDataContent())
                    {
                        foreach (var kvp in parameters)
                        {
                            form.Add(new StringContent(kvp.Value), kvp.Key);
                        }

                        var fileContent = new ByteArrayContent(fileBytes);
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                        form.Add(fileContent, "file", fileName);

                        var uploadResponse = await uploadClient.PostAsync(uploadUrl, form);
                        if (!uploadResponse.IsSuccessStatusCode)
                        {
                            // The response body is read only on failure, to include Shopify's
                            // message in the log.
                            var error = await uploadResponse.Content.ReadAsStringAsync();
                            Console.WriteLine($"Erreur upload: {uploadResponse.StatusCode} - {error}");
                            return null;
                        }

                        return resourceUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The uploader UploadAllImagesAsync relies on; it follows the same staged flow but first
        /// rejects a reply with a top-level errors member, returning null before the data lookup.
        /// </summary>
        private async Task<string> UploadLocalImageToShopify(string filePath, string productId)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                byte[] fileBytes = await File.ReadAllBytesAsync(filePath);

                // Step 1: Create staged upload request
                var gqlInput = new
                {
                    query = @"
mutation stagedUploadsCreate($input: [StagedUploadInput!]!) {
  stagedUploadsCreate(input: $input) {
    stagedTargets {
      url
      resourceUrl
      parameters {
        name
        value
      }
    }
    userErrors {
      field
      message
    }
  }
}",
                    variables = new
                    {
                        input = new[]
                        {
                            new {
                                filename = fileName,
                                mimeType = "image/jpeg",
                                resource = "IMAGE",
                                fileSize = fileBytes.Length.ToString()
                            }
                        }
                    }
                };

                var requestContent = new StringContent(JsonSerializer.Serialize(gqlInput), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync("", requestContent);
                var responseText = await response.Content.ReadAsStringAsync();

                using (var doc = JsonDocument.Parse(responseText))
                {
                    // Request-level GraphQL failures come back in this top-level errors member, so
                    // they are logged with Shopify's messages instead of ending in an exception
                    // from the data lookup.
                    if (doc.RootElement.TryGetProperty("errors", out var errors))
                    {
                        Console.WriteLine("GraphQL errors: " + errors.ToString());
                        return null;
                    }

                    var data = doc.RootElement;
                    var target = data
                        .GetProperty("data")
                        .GetProperty("stagedUploadsCreate")
                        .GetProperty("stagedTargets")[0];

                    string uploadUrl = target.GetProperty("url").GetString();
                    string resourceUrl = target.GetProperty("resourceUrl").GetString();
                    // parameters stays a JsonElement backed by doc, which is why the whole upload
                    // runs inside the using block of the document.
                    var parameters = target.GetProperty("parameters");

                    // Step 2: Upload file to Shopify staged URL
                    using (var httpClient = new HttpClient())
                    {
                        using (var form = new MultipartFormDataContent())
                        {
                            foreach (var param in parameters.EnumerateArray())
                            {
                                string name = param.GetProperty("name").GetString();
                                string value = param.GetProperty("value").GetString();
                                form.Add(new StringContent(value), name);
                            }

                            var fileContent = new ByteArrayContent(fileBytes);
                            fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                            form.Add(fileContent, "file", fileName);

                            var postResponse = await httpClient.PostAsync(uploadUrl, form);
                            var postResponseText = await postResponse.Content.ReadAsStringAsync();

                            // A failed post logs status and body and returns null, so
                            // UploadAllImagesAsync creates no media for this file.
                            if (!postResponse.IsSuccessStatusCode)
                            {
                                Console.WriteLine($"Upload failed: {postResponse.StatusCode} - {postResponseText}");
                                return null;
                            }

                            // Step 3: Return the resourceUrl to use later for productCreateMedia
                            return resourceUrl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during upload: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates product media from a resourceUrl and returns the new media's id, or null on any
        /// failure, with nothing logged.
        /// </summary>
        private async Task<string> AttachImageToProductAndGetMediaIdAsync(string productId, string imageUrl)
        {
            try
            {
                var gql = new
                {
                    query = @"
mutation productCreateMedia($productId: ID!, $media: [CreateMediaInput!]!) {
  productCreateMedia(productId: $productId, media: $media) {
    media {
      ... on MediaImage { id }
    }
    mediaUserErrors { message }
  }
}",
                    variables = new
                    {
                        productId = productId,
                        media = new[]
                        {
                    new
                    {
                        alt = "Uploaded",
                        mediaContentType = "IMAGE",
                        originalSource = imageUrl
                    }
                }
                    }
                };

                var json = JsonSerializer.Serialize(gql);
                var response = await _client.PostAsync("", new StringContent(json, Encoding.UTF8, "application/json"));
                var responseContent = await response.Content.ReadAsStringAsync();

                using var doc = JsonDocument.Parse(responseContent);
                // FirstOrDefault on an empty media array yields a default JsonElement whose
                // ValueKind is Undefined, which the next check turns into null.
                var media = doc.RootElement
                    .GetProperty("data")
                    .GetProperty("productCreateMedia")
                    .GetProperty("media")
                    .EnumerateArray()
                    .FirstOrDefault();

                // mediaUserErrors is not read; only the presence of a media object decides the
                // result. An object without an id, as for a non-image entry, makes GetProperty
                // throw and the catch returns null.
                return media.ValueKind == JsonValueKind.Object ? media.GetProperty("id").GetString() : null;
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Sets the variant's mediaIds to the single given id through productVariantUpdate; the
        /// response is neither read nor checked and any exception is discarded, so the caller
        /// always continues.
        /// </summary>
        private async Task AttachImageToVariantAsync(string variantId, string mediaId)
        {
            try
            {
                var gql = new
                {
                    query = @"
mutation variantUpdate($input: ProductVariantInput!) {
  productVariantUpdate(input: $input) {
    productVariant { id }
    userErrors { message }
  }
}",
                    variables = new
                    {
                        input = new
                        {
                            id = variantId,
                            mediaIds = new[] { mediaId }
                        }
                    }
                };

                var json = JsonSerializer.Serialize(gql);
                await _client.PostAsync("", new StringContent(json, Encoding.UTF8, "application/json"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns (variantId, colour) pairs for the product's first 100 variants that have an
        /// option named exactly Couleur, or null if anything throws; variants beyond the first 100
        /// are not fetched.
        /// </summary>
        private async Task<List<(string variantId, string color)>> GetProductVariantsAsync(string productId)
        {
            try
            {
                var query = new
                {
                    query = @"
query ($id: ID!) {
  product(id: $id) {
    variants(first: 100) {
      edges {
        node {
          id
          selectedOptions {
            name
            value
          }
        }
      }
    }
  }
}",
                    variables = new
                    {
                        id = productId
                    }
                };

                var json = JsonSerializer.Serialize(query);
                var response = await _client.PostAsync("", new StringContent(json, Encoding.UTF8, "application/json"));
                var result = await response.Content.ReadAsStringAsync();

                using var doc = JsonDocument.Parse(result);
                var results = new List<(string, string)>();

                // A null product in the reply makes GetProperty throw, so an unknown product id
                // ends as null, which UploadAllImagesAsync replaces with an empty list.
                var variants = doc.RootElement
                    .GetProperty("data")
                    .GetProperty("product")
                    .GetProperty("variants")
                    .GetProperty("edges");

                foreach (var v in variants.EnumerateArray())
                {
                    string variantId = v.GetProperty("node").GetProperty("id").GetString();
                    var options = v.GetProperty("node").GetProperty("selectedOptions");

                    // The option name is compared exactly, so variants whose colour option has
                    // another name are left out and never get an image link.
                    var colorOption = options.EnumerateArray().FirstOrDefault(o => o.GetProperty("name").GetString() == "Couleur");

                    // When no option matches, FirstOrDefault gives a default element with
                    // ValueKind Undefined, which this check filters out.
                    if (colorOption.ValueKind == JsonValueKind.Object)
                    {
                        string colorValue = colorOption.GetProperty("value").GetString();
                        results.Add((variantId, colorValue));
                    }
                }

                return results;
            }
            catch (Exception)
            {
            }
            // Reached only after a swallowed exception; an empty list, by contrast, means the
            // product was read but no variant had a Couleur option.
            return null;
        }

    }
}
