using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The production sheets (fiches suiveuses) and the stock that src/Database/05-stock.sql keeps from
/// them, in the database named by GALVALIA_TEST_DB (skipped when it is not set): a sheet moves stock
/// once it is confirmed, through the statements the sheet's components frame runs
/// (fichesuiveusedetViewModel.Confirmerlot and Annulerconfirmation), and its list deletes it
/// (fichesuiveuseCollectionViewModel.Delete). Each test works in a transaction that it rolls back.
/// </summary>
public class ProductionSheetTests
{
    /// <summary>A sheet of the product at the site, produced 10 (qtereel) in packs of 4 (qteunitaire).</summary>
    static long Sheet(NpgsqlConnection db, long produit, int site) => db.Insert("fichesuiveuses", new()
    {
        ["produitid"] = produit, ["siteid"] = site, ["etatfichesuiveuseid"] = db.Insert("etatfichesuiveuses", new() { ["libelle"] = "test" }),
        ["fichesuiveusedate"] = DateTime.Now, ["qte"] = 10m, ["qtereel"] = 10m, ["qteunitaire"] = 4m,
    });

    static long Component(NpgsqlConnection db, long sheet, long produit, int site, decimal qtereel) =>
        db.Insert("fichesuiveusedets", new() { ["fichesuiveuseid"] = sheet, ["produitid"] = produit, ["siteid"] = site, ["qte"] = qtereel, ["qtereel"] = qtereel });

    /// <summary>fichesuiveusedetViewModel.Confirmerlot's statements, in its order.</summary>
    static void Confirm(NpgsqlConnection db, long sheet)
    {
        db.Execute("update fichesuiveusedets set confirme=true where fichesuiveuseid=@p0", sheet);
        db.Execute("update detlotfichesuiveuses set confirme=true where fichesuiveuseid=@p0", sheet);
        db.Execute("update fichesuiveuses set confirme=true where fichesuiveuseid=@p0", sheet);
        db.Execute("update emballages set confirme=true where fichesuiveuseid=@p0", sheet);
    }

    static void Settings(NpgsqlConnection db, bool lots)
    {
        db.Insert("defaultconfigs", new() { ["paramstringname"] = "isproduction", ["paramboolvalue"] = true });
        if (!lots) return;
        db.Insert("defaultconfigs", new() { ["paramname"] = "lotprodobligatoire", ["paramvalue"] = "true" });
        db.Insert("defaultconfigs", new() { ["paramname"] = "mpgroupebynomchimique", ["paramvalue"] = "true" });
    }

    /// <summary>
    /// An unconfirmed sheet moves nothing; confirming it brings its output in (qtereel over
    /// qteunitaire: 10 / 4) and takes its component (qtereel) and packaging out; cancelling the
    /// confirmation (Annulerconfirmation) puts them back.
    /// </summary>
    [Fact]
    public void ConfirmingASheetMovesItsOutputComponentsAndPackagingAndCancellingPutsThemBack()
    {
        using var db = Db.Open();
        if (db == null) return;
        Settings(db, lots: false);
        var (output, site) = db.Parents();
        long component = db.Produit(), packaging = db.Produit();
        var sheet = Sheet(db, output, site);
        Component(db, sheet, component, site, 4m);
        db.Insert("emballages", new() { ["fichesuiveuseid"] = sheet, ["produitid"] = packaging, ["siteid"] = site, ["qte"] = 2m });
        decimal[] Stocks() => new[] { db.Stock(site, output), db.Stock(site, component), db.Stock(site, packaging) };
        Assert.Equal(new[] { 0m, 0m, 0m }, Stocks());

        Confirm(db, sheet);
        Assert.Equal(new[] { 2.5m, -4m, -2m }, Stocks());

        db.Execute("update  fichesuiveuses set confirme=false where fichesuiveuseid=@p0", sheet);
        db.Execute("update  detlotfichesuiveuses set confirme=false where fichesuiveuseid=@p0", sheet);
        db.Execute("update  fichesuiveusedets set confirme=false where fichesuiveuseid=@p0", sheet);
        db.Execute("update  emballages set confirme=false where fichesuiveuseid=@p0", sheet);
        Assert.Equal(new[] { 0m, 0m, 0m }, Stocks());
    }

    /// <summary>
    /// With lots mandatory and raw materials grouped by chemical name, a confirmed sheet takes out its
    /// lot rows rather than its component lines: a lot the lot generator drew from a substitute
    /// product (Genererlot: same codesimilaire) leaves that product's stock.
    /// </summary>
    [Fact]
    public void WithLotsTheConfirmedSheetsLotRowsLeaveTheStockOfTheirProducts()
    {
        using var db = Db.Open();
        if (db == null) return;
        Settings(db, lots: true);
        var (output, site) = db.Parents();
        long component = db.Produit(), substitute = db.Produit();
        var sheet = Sheet(db, output, site);
        var line = Component(db, sheet, component, site, 4m);
        foreach (var (produit, qte) in new[] { (component, 3m), (substitute, 1m) })
            db.Insert("detlotfichesuiveuses", new() { ["fichesuiveuseid"] = sheet, ["fichesuiveusedetid"] = line, ["produitid"] = produit,
                ["siteid"] = site, ["qte"] = qte, ["lot"] = "L" + produit });

        Confirm(db, sheet);
        Assert.Equal(new[] { -3m, -1m }, new[] { db.Stock(site, component), db.Stock(site, substitute) });
    }

    /// <summary>
    /// A confirmed sheet deleted from its list gives its stock back: its component lines, lot rows
    /// and packaging go with it (ON DELETE CASCADE) and each product's stock is recomputed.
    /// </summary>
    [Fact]
    public void DeletingAConfirmedSheetGivesItsStockBack()
    {
        using var db = Db.Open();
        if (db == null) return;
        Settings(db, lots: false);
        var (output, site) = db.Parents();
        var component = db.Produit();
        var sheet = Sheet(db, output, site);
        Component(db, sheet, component, site, 4m);
        Confirm(db, sheet);
        Assert.Equal(-4m, db.Stock(site, component));

        db.Execute("delete from fichesuiveuses where fichesuiveuseid=@p0", sheet);
        Assert.Equal(new[] { 0m, 0m }, new[] { db.Stock(site, output), db.Stock(site, component) });
    }

    /// <summary>
    /// Planning journalier's Supprimer (planningprodCollectionViewModel.Delete) on an open plan whose
    /// line launched a sheet: EF's delete of the plan takes its lines and keeps the sheet, unlinked.
    /// </summary>
    [Fact]
    public void DeletingAPlanKeepsItsLinesSheetUnlinked()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (output, site) = db.Parents();
        var plan = db.Insert("planningprods", new());
        var order = db.Insert("ccommandes", new() { ["clientid"] = db.Client(), ["siteid"] = site, ["modepieceid"] = 1, ["etatcommandeid"] = 1 });
        var line = db.Insert("detccs", new() { ["ccommandeid"] = order, ["produitid"] = output, ["siteid"] = site, ["taxefamilleid"] = db.Min("taxefamilles") });
        var sheet = Sheet(db, output, site);
        db.Execute("update fichesuiveuses set detplanningprodid=@p0 where fichesuiveuseid=@p1",
            db.Insert("detplanningprods", new() { ["planningprodid"] = plan, ["detccid"] = line }), sheet);

        db.Execute("DELETE FROM planningprods WHERE planningprodid = @p0", plan);
        Assert.Equal(new[] { 1m, 0m }, db.Row("select count(*), count(detplanningprodid) from fichesuiveuses where fichesuiveuseid = @p0", sheet));
    }

    /// <summary>
    /// A sheet's unit cost (04-totals.sql), read by Synthése Production (journalproduit.cs) and
    /// Stock/Date: a sheet of 10 whose packaging row (the sheet's save) costs 10 and whose component
    /// line (the components frame) costs 30, with frais 0.5, costs 30/10 + 10/10 + 0.5 = 4.5 a unit,
    /// and a real quantity of 20 halves the lines' share.
    /// </summary>
    [Fact]
    public void ASheetsUnitCostIsItsLinesOverItsQuantityPlusFrais()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (output, site) = db.Parents();
        var sheet = db.Insert("fichesuiveuses", new() { ["produitid"] = output, ["siteid"] = site, ["fichesuiveusedate"] = DateTime.Now,
            ["etatfichesuiveuseid"] = db.Insert("etatfichesuiveuses", new() { ["libelle"] = "test" }), ["qte"] = 10m, ["qtereel"] = 10m, ["frais"] = 0.5m });
        db.Insert("emballages", new() { ["fichesuiveuseid"] = sheet, ["produitid"] = db.Produit(), ["siteid"] = site, ["qte"] = 10m, ["cout"] = 10m, ["coutttc"] = 11.9m });
        db.Insert("fichesuiveusedets", new() { ["fichesuiveuseid"] = sheet, ["produitid"] = db.Produit(), ["siteid"] = site, ["qte"] = 10m, ["cout"] = 30m, ["coutttc"] = 35.7m });
        decimal[] Costs() => db.Row("select coutump, coutuemb, coututotal, coututtcmp, coututtcemb, coututtctotal from fichesuiveuses where fichesuiveuseid = @p0", sheet);
        Assert.Equal(new[] { 3m, 1m, 4.5m, 3.57m, 1.19m, 5.26m }, Costs());

        db.Execute("update fichesuiveuses set qtereel=@p1 where fichesuiveuseid=@p0", sheet, 20m);
        Assert.Equal(new[] { 1.5m, 0.5m, 2.5m, 1.785m, 0.595m, 2.88m }, Costs());
    }

    /// <summary>
    /// A trial sheet's stock confirmation (fichesuiveuseversiondetViewModel.Confirmerlot) stores the
    /// flag on the sheet and its lines, and cancelling it (Annulerconfirmation) clears them: the
    /// statements also name the lines' confirme and the lot rows' table, which the model does not map.
    /// </summary>
    [Fact]
    public void ATrialSheetsConfirmationIsStoredAndCancelled()
    {
        using var db = Db.Open();
        if (db == null) return;
        var trial = db.Insert("fichesuiveuseversions", new() { ["nomenclatureessaiid"] = db.Insert("nomenclatureessais", new() { ["libelle"] = "test" }) });
        db.Insert("fichesuiveuseversiondets", new() { ["fichesuiveuseversionid"] = trial, ["qte"] = 1m });
        void Flag(bool value)
        {
            db.Execute("update  fichesuiveuseversions set confirme=@p1 where fichesuiveuseversionid=@p0", trial, value);
            db.Execute("update  detlotfichesuiveuseversions set confirme=@p1 where fichesuiveuseversionid=@p0", trial, value);
            db.Execute("update  fichesuiveuseversiondets set confirme=@p1 where fichesuiveuseversionid=@p0", trial, value);
        }
        decimal[] Flags() => db.Row("select (select confirme::int from fichesuiveuseversions where fichesuiveuseversionid = @p0), " +
            "(select bool_and(confirme)::int from fichesuiveuseversiondets where fichesuiveuseversionid = @p0)", trial);

        Flag(true);
        Assert.Equal(new[] { 1m, 1m }, Flags());
        Flag(false);
        Assert.Equal(new[] { 0m, 0m }, Flags());
    }
}
