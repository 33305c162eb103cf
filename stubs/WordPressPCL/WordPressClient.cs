// Stand-in for the WordPressPCL client library (not served by any registry here): the part the program
// calls to put a product image on the web shop - a WordPressClient with JWT authentication whose
// Media.Create uploads a file to <base>/<path>media (WordPress REST API) and returns the created
// media's id and URL. The upload is done for real with HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using WordPressPCL.Client;
using WordPressPCL.Models;

namespace WordPressPCL.Models
{
    public enum AuthMethod { Bearer, JWT }

    /// <summary>A media item created on the site.</summary>
    public class MediaItem
    {
        public int Id { get; set; }
        public string SourceUrl { get; set; }
    }
}

namespace WordPressPCL.Client
{
    /// <summary>The media endpoint of the site.</summary>
    public class Media
    {
        private readonly WordPressClient _client;
        internal Media(WordPressClient client) { _client = client; }

        /// <summary>Uploads the stream as a file named filename and returns the created media item.</summary>
        public async Task<MediaItem> Create(Stream fileStream, string filename)
        {
            if (fileStream == null) throw new ArgumentNullException(nameof(fileStream));
            using var content = new StreamContent(fileStream);
            content.Headers.ContentType = new MediaTypeHeaderValue(ContentTypeOf(filename));
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = filename };
            using var request = new HttpRequestMessage(HttpMethod.Post, _client.Endpoint("media")) { Content = content };
            _client.Authorize(request);
            using HttpResponseMessage response = await WordPressClient.Http.SendAsync(request).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"WordPress media upload failed ({(int)response.StatusCode}): {body}");
            using JsonDocument json = JsonDocument.Parse(body);
            JsonElement root = json.RootElement;
            return new MediaItem
            {
                Id = root.TryGetProperty("id", out JsonElement id) ? id.GetInt32() : 0,
                SourceUrl = root.TryGetProperty("source_url", out JsonElement url) ? url.GetString() : null,
            };
        }

        private static string ContentTypeOf(string filename)
        {
            switch (Path.GetExtension(filename ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".webp": return "image/webp";
                case ".bmp": return "image/bmp";
                case ".svg": return "image/svg+xml";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}

namespace WordPressPCL
{
    /// <summary>Client of a WordPress site's REST API (base URI, e.g. https://site/wp-json/, and the API path, e.g. wp/v2/).</summary>
    public class WordPressClient
    {
        internal static readonly HttpClient Http = new HttpClient();
        private readonly Uri _baseUri;
        private readonly string _defaultPath;
        private string _jwtToken;

        public WordPressClient(string uri, string defaultPath = "wp/v2/")
        {
            if (string.IsNullOrEmpty(uri)) throw new ArgumentNullException(nameof(uri));
            _baseUri = new Uri(uri.EndsWith("/") ? uri : uri + "/");
            _defaultPath = string.IsNullOrEmpty(defaultPath) ? string.Empty : (defaultPath.EndsWith("/") ? defaultPath : defaultPath + "/");
            Media = new Media(this);
        }

        public AuthMethod AuthMethod { get; set; } = AuthMethod.Bearer;

        public Media Media { get; }

        public void SetJWToken(string token) => _jwtToken = token;

        internal Uri Endpoint(string route) => new Uri(_baseUri, _defaultPath + route);

        internal void Authorize(HttpRequestMessage request)
        {
            if (!string.IsNullOrEmpty(_jwtToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
        }
    }
}
