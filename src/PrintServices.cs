using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Galvalia
{
    /// <summary>
    /// Client of the station's remote label-print service: a barcode print job is posted as JSON
    /// to the address set for the station (mydbinit.UrlApi).
    /// </summary>
    public class PrintServices
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Sends the job and returns true when the service accepted it; false when it answered
        /// with an error or could not be reached.
        /// </summary>
        public async Task<bool> PrintBarcode(Views.barcodeprintinfo myinfo)
        {
            try
            {
                string json = JsonConvert.SerializeObject(myinfo, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    var response = await _httpClient.PostAsync(mydbinit.UrlApi, content);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
