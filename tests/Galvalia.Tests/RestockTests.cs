using Galvalia.Services;
using Microsoft.AspNetCore.Builder;
using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Job: "Alimentation Stock" (dispatchingView.btnalimenter_Click) asks the back-end web service,
/// through ProduitService.AlimenterStockManuel, to restock from yesterday's till sales: its
/// replacement (stubs/UrlwebApi, started here as in UrlwebApiTests) writes them on the pending
/// alimentation dispatch (type 1) from site 101 to the site that sold, which Actualiser then lists.
/// The service writes on its own connection, so the rows are committed and deleted when the test ends.
/// </summary>
[Collection("mydbinit")]
public class RestockTests : IAsyncLifetime
{
    WebApplication app;
    NpgsqlConnection cn;
    readonly List<(string table, long id)> inserted = new();
    long lastDispatching;

    public async Task InitializeAsync()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        if (string.IsNullOrEmpty(cs)) return;
        Session.Reset();
        app = UrlwebApi.WebService.Build(cs, 0);
        await app.StartAsync();
        mydbinit.UrlwebApi = app.Urls.First();
        cn = new NpgsqlConnection(cs);
        cn.Open();
        lastDispatching = Convert.ToInt64(cn.Scalar("select coalesce(max(dispatchingid), 0) from dispatchings"));
    }

    public async Task DisposeAsync()
    {
        mydbinit.UrlwebApi = null;
        if (app == null) return;
        await app.StopAsync();
        cn.Execute("delete from dispatchings where dispatchingid > @p0", lastDispatching);
        foreach (var (table, id) in Enumerable.Reverse(inserted))
        {
            if (table == "produit2s")
                foreach (var t in new[] { "detdispatchings", "stocks" }) cn.Execute($"delete from {t} where produit2id = @p0", id);
            if (table == "produits")
                foreach (var t in new[] { "stock2s", "stocks" }) cn.Execute($"delete from {t} where produitid = @p0", id);
            cn.Execute($"delete from {table} where {table.TrimEnd('s')}id = @p0", id);
        }
        cn.Dispose();
    }

    long Add(string table, Dictionary<string, object> values)
    {
        var id = cn.Insert(table, values);
        inserted.Add((table, id));
        return id;
    }

    /// <summary>A variant sold (3) yesterday at the till of the first site becomes a pending line of 3 from site 101 to that site.</summary>
    [Fact]
    public async Task AlimenterStockManuel_PutsYesterdaysTillSales_OnThePendingAlimentation()
    {
        if (app == null) return;
        // 03-data.sql seeds site 100 only; the alimentation's sender, site 101, is the warehouse the screen's save requires.
        if (cn.Scalar("select 1 from sites where siteid = 101") == null)
            Add("sites", new() { ["siteid"] = 101, ["libelle"] = "Dépôt" });
        var site = (int)cn.Min("sites");
        var produit = Add("produits", new() { ["produitlibelle"] = "restock test", ["familleid"] = cn.Min("familles"), ["sousfamilleid"] = cn.Min("sousfamilles"),
            ["taxefamilleid"] = cn.Min("taxefamilles"), ["uniteid"] = cn.Min("unites"), ["typeproduitid"] = cn.Min("typeproduits") });
        var variant = Add("produit2s", new() { ["produitid"] = produit, ["tailleid"] = Add("tailles", new()), ["couleurid"] = Add("couleurs", new()) });
        var ticket = Add("ctickets", new() { ["clientid"] = Add("clients", new() { ["nom"] = "restock", ["clientfamilleid"] = Add("clientfamilles", new()) }),
            ["siteid"] = site, ["cticketdate"] = DateTime.Today.AddDays(-1).AddHours(10), ["modepieceid"] = Add("modepieces", new()), ["etatblid"] = 1 });
        Add("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["produit2id"] = variant, ["siteid"] = site, ["qte"] = 3m });

        var answer = await new ProduitService().AlimenterStockManuel();

        Assert.True(answer.IsSuccess, answer.ErrorMessage);
        Assert.Equal(new[] { 101m, site, 3m }, cn.Row("select h.siteid, h.siterecepteurid, d.qte from detdispatchings d join dispatchings h using (dispatchingid) " +
            "where d.produit2id = @p0 and d.typeid = 1 and h.typeid = 1 and d.etatdispatchingid = 0 and h.etatdispatchingid = 0", variant));
    }
}
