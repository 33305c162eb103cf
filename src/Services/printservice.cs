/*
 * Fetches a report record by name from the web API at the configured base address and deserializes
 * the JSON body into a masterreport only when the status is 200. Any other status returns null
 * without a message.
 */
using Galvalia.Model;
using System;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
namespace Galvalia.Services
{
    public class PrintService
    {
        public async Task<masterreport> Getreportbyname(string reportname)
        {
            masterreport returnResponse = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = mydbinit.UrlwebApi+"/api/Initprint/Getreportbyname/"+ reportname;
                    HttpResponseMessage httpResponse = await client.GetAsync(url);
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        returnResponse = JsonConvert.DeserializeObject<masterreport>(await httpResponse.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception)
            {
                DXMessageBox.Show("Probleme API Print");
            }
            return returnResponse;
        }
    }
}
