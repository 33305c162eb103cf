// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the routes the program calls under UrlwebApi, each with the
// method, body and answer its caller uses: a MainResponseModel whose Content holds what the caller
// deserializes (Newtonsoft, names as the program's classes spell them), except Getreportbyname,
// whose caller (PrintService) reads a masterreport as the whole body. It listens on loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UrlwebApi
{
    public static class WebService
    {
        static readonly string[] PushRoutes =
        {
            "UpdateProdduit2s", "UpdateProduitwebshopify", "UpdateProduitweb", "UpdateStockProduitweb", "UpdatePrixbyparentid",
            "UpdateStockwebbyparentid", "UpdateStockPrixVariations", "Envoyerattrebutestoweb",
        };

        /// <summary>The service on the database connectionString, listening at port on 127.0.0.1 (0: a free port).</summary>
        public static WebApplication Build(string connectionString, int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var db = new Db(connectionString);
            var reads = new Reads(db);
            var pushes = new Pushes();

            app.MapPut("/api/stock/Getetatdestock", (HttpRequest r) => Read<FilterProduit>(r, reads.Etatdestock));
            app.MapPut("/api/produit/Getmvtsproduits", (HttpRequest r) => Read<FilterProduit>(r, reads.Mvtsproduits));
            app.MapPut("/api/produit/Getcollectionproduit", (HttpRequest r) => Read<FilterProduit>(r, reads.Produits));
            app.MapPut("/api/client/Getrelevebyclientid", (HttpRequest r) => Read<CustomFilters>(r, new Releve(db).Compute));
            app.MapPut("/api/creglement/Getcollection", (HttpRequest r) => Read<CreglementFilter>(r, reads.Creglements));
            var writes = new Writes(connectionString);
            // The two writes answer 200 once done; a failure is an error status, which ApiClient checks.
            app.MapDelete("/api/creglement", async (HttpRequest r) =>
            {
                writes.DeleteCreglements(JsonConvert.DeserializeObject<List<long>>(await new StreamReader(r.Body).ReadToEndAsync()));
                return Results.Ok();
            });
            app.MapPut("/api/creglement/status", async (HttpRequest r) =>
            {
                writes.UpdateStatus(JsonConvert.DeserializeObject<Writes.StatusChange>(await new StreamReader(r.Body).ReadToEndAsync()));
                return Results.Ok();
            });
            foreach (var name in new[] { "users", "status", "modes" })
                app.MapGet("/api/lookup/" + name, () => Answer(() => reads.Lookup(name)));
            app.MapGet("/api/MasterView/Getmasterviewbyclassename/{name}", (string name) => Answer(() => reads.Masterview(name)));
            app.MapGet("/api/Initprint/Getreportbyname/{name}", (string name) =>
            {
                var report = reads.Report(name);
                return report == null ? Results.NotFound() : Json(report);
            });

            foreach (var route in PushRoutes)
                app.MapPut("/api/produit/" + route, async (HttpRequest r) => Json(pushes.Keep(route, await Token(r))));
            app.MapPut("/api/produit/UpdateImageweb/{produitid:long}", (long produitid) => Json(pushes.Keep("UpdateImageweb", produitid)));
            app.MapPut("/api/Stock/alimenter-stock-manuel", () => Answer(() => new Restock(connectionString).FromYesterdaysSales()));
            foreach (var kind in new[] { "taille", "couleur" })
                app.MapPut("/api/produit/verification" + kind, async (HttpRequest r) => Json(pushes.Verify(kind, await Token(r))));
            return app;
        }

        static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        /// <summary>The read's rows in Content; a failure is IsSuccess false with its message, as the callers check.</summary>
        static IResult Answer(Func<object> read)
        {
            try
            {
                var content = read();
                return Json(content == null
                    ? new MainResponseModel { ErrorMessage = "Aucune donnée" }
                    : new MainResponseModel { IsSuccess = true, Content = content });
            }
            catch (Exception ex)
            {
                return Json(new MainResponseModel { ErrorMessage = ex.Message });
            }
        }

        static async Task<JToken> Token(HttpRequest r)
        {
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        static async Task<IResult> Read<T>(HttpRequest r, Func<T, object> read) where T : new()
        {
            var filter = JsonConvert.DeserializeObject<T>(await new StreamReader(r.Body).ReadToEndAsync()) ?? new T();
            return Answer(() => read(filter));
        }
    }
}
