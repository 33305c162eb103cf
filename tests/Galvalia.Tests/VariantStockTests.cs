using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: the product screens list a product's variants (size/colour) with their stock
/// (produit2.GetProduit2stk, handed the context's produit2s and the current site's stocks).
/// </summary>
[Collection("mydbinit")]
public class VariantStockTests
{
    public VariantStockTests() => Reset();

    static produit2 V(long id, string size, string barcode = null) => new()
    {
        produit2id = id, produitid = 9, barcode2 = barcode, taille = new taille { taillelibelle = size },
        couleur = new couleur { couleurlibelle = "Rouge", couleurcode = "#F00" },
    };

    [Fact]
    public void EachVariantWithItsStock_AVariantWithoutStockShowsZero()
    {
        var variants = new[] { V(1, "S", "B-S"), V(2, "M") }.AsQueryable();
        var stocks = new[] { new stock { produitid = 9, produit2id = 1, qtestock = 4m }, new stock { produitid = 9, qtestock = 50m } }.AsQueryable();

        var rows = produit2.GetProduit2stk(variants, stocks).ToList();

        Assert.Equal(new[] { (1L, "S", 4m, "B-S"), (2L, "M", 0m, "2") },     // no barcode: the variant id
            rows.Select(r => (r.produit2id, r.taillelibelle, r.qtestock, r.barcode2)));
        Assert.Equal(("Rouge", "#F00"), (rows[0].couleurlibelle, rows[0].couleurcode));
    }
}
