using Galvalia.Services;
using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Job: "Alimentation Stock" (dispatchingView.btnalimenter_Click) asks the back-end web service,
/// through ProduitService.AlimenterStockManuel, to restock from yesterday's till sales: its
/// replacement (stubs/UrlwebApi, started by WebServiceTest) writes them on the pending
/// alimentation dispatch (type 1) from site 101 to the site that sold, which Actualiser then lists.
/// </summary>
[Collection("mydbinit")]
public class RestockTests : WebServiceTest
{
    long lastDispatching;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        if (app != null) lastDispatching = Convert.ToInt64(cn.Scalar("select coalesce(max(dispatchingid), 0) from dispatchings"));
    }

    public override Task DisposeAsync()
    {
        if (app != null) cn.Execute("delete from dispatchings where dispatchingid > @p0", lastDispatching);
        return base.DisposeAsync();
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
        var produit = Add("produits", cn.ProduitRow(new() { ["produitlibelle"] = "restock test" }));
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
