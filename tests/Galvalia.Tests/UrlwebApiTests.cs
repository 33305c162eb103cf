using Galvalia.Services;
using Galvalia.Views;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The web service tests' fixture: the replacement (stubs/UrlwebApi) started on 127.0.0.1 at a free port
/// on the database named by GALVALIA_TEST_DB (skipped when it is not set), mydbinit.UrlwebApi pointing
/// at it, and a connection of the test's own. The service reads and writes on its own connection, so
/// the rows a test adds (<see cref="Add"/>) are committed, and deleted again, with the stock rows
/// the triggers made for them and the dispatch lines of a variant, when it ends.
/// </summary>
public abstract class WebServiceTest : IAsyncLifetime
{
    protected WebApplication app;
    protected NpgsqlConnection cn;
    protected readonly List<(string table, long id)> inserted = new();

    public virtual async Task InitializeAsync()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        if (string.IsNullOrEmpty(cs)) return;
        Session.Reset();
        app = UrlwebApi.WebService.Build(cs, 0);
        await app.StartAsync();
        mydbinit.UrlwebApi = app.Urls.First();
        cn = new NpgsqlConnection(cs);
        cn.Open();
    }

    public virtual async Task DisposeAsync()
    {
        mydbinit.UrlwebApi = null;
        if (app == null) return;
        await app.StopAsync();
        foreach (var (table, id) in Enumerable.Reverse(inserted))
        {
            var key = table.TrimEnd('s') + "id";
            if (table == "produit2s") cn.Execute("delete from detdispatchings where produit2id = @p0", id);
            if (table == "produits") cn.Execute("delete from stockbybobines where produitid = @p0", id);
            if (table is "produits" or "produit2s")
                foreach (var t in new[] { "stock2s", "stocks" }) cn.Execute($"delete from {t} where {key} = @p0", id);
            cn.Execute($"delete from {table} where {key} = @p0", id);
        }
        cn.Dispose();
    }

    protected long Add(string table, Dictionary<string, object> values)
    {
        var id = cn.Insert(table, values);
        inserted.Add((table, id));
        return id;
    }
}

/// <summary>
/// Job: with mydbinit.UrlwebApi set, the screens that read the back-end web service get their rows from
/// its replacement (stubs/UrlwebApi), computed from the database, through the program's own callers
/// (ProduitService, ApiClient).
/// </summary>
[Collection("mydbinit")]
public class UrlwebApiTests : WebServiceTest
{
    static readonly DateTime Received = new(2024, 3, 5), Delivered = new(2024, 3, 20);

    /// <summary>A product received (10) on 5 March 2024 and delivered (3) on 20 March at the first site.</summary>
    (long produit, int site, long client) ReceivedAndDelivered()
    {
        var site = (int)cn.Min("sites");
        var produit = Add("produits", cn.ProduitRow(new() { ["produitlibelle"] = "api test", ["ttc_vente"] = 2m }));
        var fournisseur = Add("fournisseurs", new() { ["nom"] = "api frs", ["fournisseurfamilleid"] = Add("fournisseurfamilles", new()) });
        var client = Add("clients", new() { ["nom"] = "api client", ["clientfamilleid"] = Add("clientfamilles", new()) });
        var modepiece = Add("modepieces", new());
        var fbl = Add("fbls", new() { ["fournisseurid"] = fournisseur, ["siteid"] = site, ["modepieceid"] = modepiece, ["etatblid"] = 1,
            ["fbldate"] = Received, ["fblnumero"] = 7001L });
        Add("detfbls", new() { ["fblid"] = fbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m, ["ttc"] = 1.5m });
        var cbl = Add("cbls", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece, ["etatblid"] = 1,
            ["cbldate"] = Delivered, ["cblnumero"] = 7002L });
        Add("detcbls", new() { ["cblid"] = cbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 3m, ["ttc"] = 2m });
        return (produit, site, client);
    }

    /// <summary>
    /// Etat de stock (etatstockView.Consulter): the product's row holds the period's purchases and sales
    /// and its stock; with an end date before the delivery, the stock at that date and no sale.
    /// </summary>
    [Fact]
    public async Task StockState_FromTheJournalAndTheStock_UpToTheEndDate()
    {
        if (app == null) return;
        var (produit, site, _) = ReceivedAndDelivered();

        var all = await new ProduitService().Getetatdestock(new filterproduit { produitid = produit });
        Assert.True(all.IsSuccess, all.ErrorMessage);
        var row = Assert.Single(JsonConvert.DeserializeObject<List<etatstock>>(all.Content.ToString()));
        Assert.Equal((10m, 3m, 7m, 14m), (row.achat, row.vente, row.stock, row.valstk));
        Assert.Equal(cn.Scalar("select libelle from sites where siteid = @p0", site), row.sitelibelle);

        var before = await new ProduitService().Getetatdestock(new filterproduit { produitid = produit, siteid = new() { site },
            datefin = new DateTime(2024, 3, 10) });
        row = Assert.Single(JsonConvert.DeserializeObject<List<etatstock>>(before.Content.ToString()));
        Assert.Equal((10m, 0m, 10m), (row.achat, row.vente, row.stock));
    }

    /// <summary>Mouvements produits (mvtsproduitsView.Consulter): each line that moved the product's stock, in the period.</summary>
    [Fact]
    public async Task ProductMovements_OneRowPerStockLine_InThePeriod()
    {
        if (app == null) return;
        var (produit, _, _) = ReceivedAndDelivered();

        var all = await new ProduitService().Getmvtsproduits(new filterproduit { produitid = produit });
        Assert.True(all.IsSuccess, all.ErrorMessage);
        var rows = JsonConvert.DeserializeObject<List<mvtsproduits>>(all.Content.ToString());
        Assert.Equal(new[] { (Received, 10m, 0m, 7001m, 1.5m, 0m), (Delivered, 0m, 3m, 7002m, 0m, 2m) },
            rows.Select(x => (x.date, x.entrer, x.sortie, x.docnumero, x.achat, x.vente)));

        var march20 = await new ProduitService().Getmvtsproduits(new filterproduit { produitid = produit, datedebut = Delivered, datefin = Delivered });
        Assert.Equal(7002m, Assert.Single(JsonConvert.DeserializeObject<List<mvtsproduits>>(march20.Content.ToString())).docnumero);
    }

    /// <summary>
    /// The service answers with an error status (here 404, on an address under which it serves
    /// nothing): the caller gets the status in ErrorMessage, as the class contract says, not an
    /// empty model that looks like a call that returned nothing.
    /// </summary>
    [Fact]
    public async Task AnErrorStatusComesBackInErrorMessage()
    {
        if (app == null) return;
        mydbinit.UrlwebApi = app.Urls.First() + "/absent";

        var stock = await new ProduitService().Getetatdestock(new filterproduit());
        var mvts = await new ProduitService().Getmvtsproduits(new filterproduit());

        Assert.Equal((false, "404 Not Found"), (stock.IsSuccess, stock.ErrorMessage));
        Assert.Equal((false, "404 Not Found"), (mvts.IsSuccess, mvts.ErrorMessage));
    }

    /// <summary>
    /// Règlements (creglementCollectionViewModel, with UrlwebApi set): the lookups and the payments of a
    /// customer (group Client), each with the number of the document it pays; a status set and a
    /// deletion through the service reach the database.
    /// </summary>
    [Fact]
    public async Task Payments_OfTheCustomer_WithThePaidDocumentNumber_AndTheLookups()
    {
        if (app == null) return;
        var (_, site, client) = ReceivedAndDelivered();
        var cbl = inserted.Last(x => x.table == "cbls").id;
        Add("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["modereglementid"] = 1, ["statusreglementid"] = 2, ["agencebid"] = cn.Min("agencebs"),
            ["typeid"] = 2, ["documentid"] = cbl, ["montant"] = 6m, ["montantnet"] = 6m, ["date"] = Delivered, ["echeance"] = Delivered });

        var api = new ApiClient();
        Assert.Contains((await api.GetModesReglementAsync()), m => m.modereglementid == 1);
        Assert.Contains((await api.GetStatusReglementAsync()), s => s.statusreglementid == 2);
        Assert.Contains((await api.GetUsersAsync()), u => u.login == "Admin");

        var paid = await api.GetCreglementsAsync(new CreglementFilter { GroupeType = "Client", GroupeId = client });
        var payment = Assert.Single(paid);
        Assert.Equal(("7002", "BL", 6m, "api client"), (payment.documentnumero, payment.documenttype, payment.montant, payment.client.nom));
        Assert.Empty(await api.GetCreglementsAsync(new CreglementFilter { GroupeType = "Client", GroupeId = client, DateFin = Received }));

        await api.UpdateStatusAsync(new[] { payment.creglementid }, 4);
        Assert.Equal(4, Assert.Single(await api.GetCreglementsAsync(new CreglementFilter { GroupeType = "Client", GroupeId = client })).statusreglementid);
        await api.DeleteCreglementsAsync(new[] { payment.creglementid });
        Assert.Empty(await api.GetCreglementsAsync(new CreglementFilter { GroupeType = "Client", GroupeId = client }));
    }
    /// <summary>
    /// Règlements with a web API address that is no absolute URI (a host name without http://): the
    /// client fails when it is made, instead of failing later on every call.
    /// </summary>
    [Fact]
    public void Payments_ApiAddressWithoutScheme_FailsWhenTheClientIsMade()
    {
        if (app == null) return;
        mydbinit.UrlwebApi = "serveur/api";
        Assert.Throws<UriFormatException>(() => new ApiClient());
    }
}
