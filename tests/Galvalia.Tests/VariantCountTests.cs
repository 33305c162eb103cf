using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Job: a product's own stocks row (produit2id null) already counts its variants' lines (05-stock.sql),
/// so the stock readers count each unit once: the stock list in global mode (stock.GetstockInfo with
/// mydbinit.showstockglobal, handed the stocks rows as the database keeps them) and the stock state
/// (etatstockView through ProduitService.Getetatdestock, the web service's replacement started
/// in-process by WebServiceTest).
/// </summary>
[Collection("mydbinit")]
public class VariantCountTests : WebServiceTest
{
    public override Task DisposeAsync()
    {
        mydbinit.showstockglobal = false;
        return base.DisposeAsync();
    }

    [Fact]
    public async Task AProductWithTwoVariantsReceived6And4_Counts10()
    {
        if (app == null) return;
        var site = (int)cn.Min("sites");
        var produit = Add("produits", cn.ProduitRow(new() { ["produitlibelle"] = "variant count" }));
        var fbl = Add("fbls", new() { ["fournisseurid"] = Add("fournisseurs", new() { ["nom"] = "frs",
            ["fournisseurfamilleid"] = Add("fournisseurfamilles", new()) }), ["siteid"] = site, ["modepieceid"] = Add("modepieces", new()),
            ["etatblid"] = 1, ["fbldate"] = DateTime.Now });
        foreach (var (size, qte) in new[] { ("S", 6m), ("M", 4m) })
            Add("detfbls", new() { ["fblid"] = fbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = qte,
                ["produit2id"] = Add("produit2s", new() { ["produitid"] = produit, ["tailleid"] = Add("tailles", new() { ["taillelibelle"] = size }),
                    ["couleurid"] = Add("couleurs", new() { ["couleurlibelle"] = "Rouge" }) }) });

        var product = new produit { produitid = produit };
        var stocks = new List<stock>();
        using (var cmd = new NpgsqlCommand("select produit2id, siteid, qtestock from stocks where produitid = @p0", cn))
        {
            cmd.Parameters.AddWithValue("p0", produit);
            using var r = cmd.ExecuteReader();
            while (r.Read())
                stocks.Add(new stock { produitid = produit, produit = product, produit2id = r.IsDBNull(0) ? null : r.GetInt64(0),
                    siteid = r.GetInt32(1), qtestock = r.GetDecimal(2) });
        }
        mydbinit.showstockglobal = true;
        Assert.Equal(10m, Assert.Single(stock.GetstockInfo(stocks.AsQueryable())).qtestock);

        var state = await new ProduitService().Getetatdestock(new filterproduit { produitid = produit });
        Assert.True(state.IsSuccess, state.ErrorMessage);
        Assert.Equal(new[] { ("M", 4m), ("S", 6m) },     // the variant rows hold it all: the product's own row is left out
            JsonConvert.DeserializeObject<List<etatstock>>(state.Content.ToString()).Select(x => (x.taillelibelle, x.stock)));
    }
}
