using Galvalia;
using Galvalia.Model;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Job: the product editor's Tarifs tab lists the product's quantity tiers with their net prices
/// (tarifproduitdet.GetProduitInfo, handed the context's DbSet; an in-memory list stands for it).
/// The overlap rule of a new tier (ProduitViewModel.Addrowtarif) reads departmentContext and shows
/// DXMessageBox, so it does not run here.
/// </summary>
[Collection("mydbinit")]
public class TierPriceTests
{
    public TierPriceTests() => Session.Reset();

    [Fact]
    public void TierNetPricesFromTheProductSalePriceAndTaxes_RoundedToTheSettingsPrecision()
    {
        var p = new produit { ht_vente = 200m, dcvente = 1m, fodecvente = 2m, tvavente = 19m };
        var q = new[] { new tarifproduitdet { produitid = 1, qte1 = 10m, qte2 = 49m, remise = 10m, produit = p } }.AsQueryable();

        mydbinit.decimalprecision = 3;
        var tier = tarifproduitdet.GetProduitInfo(q).Single();
        Assert.Equal((180m, 220.626m), (tier.htnet, tier.ttcnet)); // 200 less 10 %, then 180 * 1.03 * 1.19
        mydbinit.decimalprecision = 2;
        try { Assert.Equal(220.63m, tarifproduitdet.GetProduitInfo(q).Single().ttcnet); }
        finally { mydbinit.decimalprecision = 3; }
    }
}

/// <summary>
/// The layout designer (detailMasterViewModel.DeleteMasterView) deletes only a layout's masterviews
/// row; its columns, sorts and user grants go with it in the database named by GALVALIA_TEST_DB
/// (skipped when it is not set), so no screen reads them back afterwards.
/// </summary>
public class LayoutDeleteTests
{
    [Fact]
    public void DeletingALayoutTakesItsColumnsSortsAndGrants()
    {
        using var db = Db.Open();
        if (db == null) return;
        // "allowSorting" is a quoted column, which Db.Insert does not quote
        var view = Convert.ToInt64(db.Scalar("insert into masterviews (classename, libelle, rowheight, fontsize, isgras, standard, ispublic, " +
            "allowresizecolumn, allowfiltercolumn, \"allowSorting\", showsummary, isgrassummary, fontsizesummary, allowfiltermulticolumn, " +
            "filtermulticolumnposition, showcriteria, hidefilterrow, trieascendant) values ('testCollectionView', 'Test', 30, 12, false, false, true, " +
            "false, true, false, false, true, 14, true, 0, false, false, false) returning masterviewid"));
        db.Insert("masterviewdets", new() { ["masterviewid"] = (int)view, ["libelle"] = "reference", ["visible"] = true, ["ordree"] = 0 });
        db.Insert("masterviewdets", new() { ["masterviewid"] = (int)view, ["libelle"] = "produitlibelle", ["visible"] = false, ["ordree"] = 1 });
        db.Insert("masterviewtries", new() { ["masterviewid"] = (int)view, ["libelle"] = "reference", ["tritype"] = "Ascending" });
        db.Insert("masterviewusers", new() { ["masterviewid"] = (int)view, ["userid"] = (int)db.Min("users"), ["classename"] = "testCollectionView", ["isdefault"] = true });

        db.Execute("delete from masterviews where masterviewid = @p0", (int)view);

        Assert.Equal(new[] { 0m, 0m, 0m }, db.Row("select (select count(*) from masterviewdets where masterviewid = @p0), " +
            "(select count(*) from masterviewtries where masterviewid = @p0), (select count(*) from masterviewusers where masterviewid = @p0)", (int)view));
    }
}
