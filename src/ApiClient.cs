/*
 * Wraps calls to a web API that lists, deletes and re-statuses creglement records and fetches
 * lookup lists. One HttpClient with a fixed base address serves every method. Reads parse the body
 * into a MainResponseModel envelope, then parse its Content again as the typed list. Request
 * bodies are written with System.Text.Json, but responses are read with Newtonsoft.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Galvalia;
using Galvalia.Model;
using Newtonsoft.Json;

public class ApiClient
{
    private readonly HttpClient _httpClient;
    public ApiClient()
    {
        try
        {

            // An empty or null configured value falls back to the local host root, so only a
            // malformed non-empty value can make construction fail.
            string url_base = mydbinit.UrlwebApi;
            if(string.IsNullOrEmpty(url_base))
            {
                url_base = "http://localhost/";
            }
            // If the base string is not a valid absolute URI, the constructor throws the error
            // to the caller.
            _httpClient = new HttpClient
            {
                BaseAddress =new Uri(url_base)
            };
        }
        catch (Exception)
        {
            throw;
           
        }
    }

    // 1) Récupérer la liste avec filtres

    public async Task<ObservableCollection<creglement>> GetCreglementsAsync(CreglementFilter filter)
    {
        try
        {
            using var content = JsonContent.Create(filter);

            // The response status is not checked, so whatever body comes back goes through the
            // envelope parse, and any failure along the way ends in the null return.
            var resp = await _httpClient.PutAsync("/api/creglement/Getcollection", content);
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<Galvalia.Services.MainResponseModel>(json);
            // Content is turned back into JSON text via ToString and deserialized a second time,
            // so a null Content throws here and is caught.
            var liste = JsonConvert.DeserializeObject<List<creglement>>(result.Content.ToString());
            return new ObservableCollection<creglement>(liste);

        }
        catch (Exception)
        {
        }


        return null;
    }

    // 2) Supprimer plusieurs avec un DELETE + body

    public async Task DeleteCreglementsAsync(IEnumerable<long> ids)
    {
        // Unlike the other paths, this one has no leading slash, so it is resolved relative to the
        // base address's path rather than from the host root.
        var request = new HttpRequestMessage(HttpMethod.Delete, "api/creglement")
        {
            Content = JsonContent.Create(ids)
        };
        var resp = await _httpClient.SendAsync(request);
        // Nothing is caught here, so a non-success status reaches the caller as an
        // HttpRequestException.
        resp.EnsureSuccessStatusCode();
    }

    // 3) Mettre à jour status groupées

    public async Task UpdateStatusAsync(IEnumerable<long> ids, int newStatusId)
    {
        try
        {
            var data = new
            {
                ids = ids,
                newStatusId = newStatusId
            };
            // Sends the anonymous object as JSON with members ids and newStatusId. A non-success
            // status throws inside the try and is caught, so callers see the call complete either
            // way.
            var resp = await _httpClient.PutAsJsonAsync("api/creglement/status", data);
            resp.EnsureSuccessStatusCode();
        }
        catch (Exception)
        {
        }
    }

    // 4) Listes pour remplir combobox
    public async Task<List<modereglement>> GetModesReglementAsync()
    {
        try
        {
            var resp = await _httpClient.GetAsync("/api/lookup/modes");
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<Galvalia.Services.MainResponseModel>(json);
            return JsonConvert.DeserializeObject<List<modereglement>>(result.Content.ToString());
        }
        catch (Exception )
        {
        }
        return null;
    }

    public async Task<List<statusreglement>> GetStatusReglementAsync()
    {
        try
        {
            var resp = await _httpClient.GetAsync("/api/lookup/status");
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<Galvalia.Services.MainResponseModel>(json);
            return JsonConvert.DeserializeObject<List<statusreglement>>(result.Content.ToString());
        }
        catch (Exception)
        {
        }
        return null;
    }

    public async Task<List<user>> GetUsersAsync()
    {
        try
        {
            var resp = await _httpClient.GetAsync("/api/lookup/users");
            var json = await resp.Content.ReadAsStringAsync();

            var result = JsonConvert.DeserializeObject<Galvalia.Services.MainResponseModel>(json);
            var liste = JsonConvert.DeserializeObject<List<user>>(result.Content.ToString());
           
            return liste;
            
        }
        catch (Exception)
        {
        }
        return null;
    }
}
