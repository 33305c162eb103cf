using System.Data.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The stock functions that src/Database/06-functions.sql gives the program, called with the program's
/// own SQL text and parameters, in the database named by GALVALIA_TEST_DB (skipped when it is not set).
/// The row functions are read through EF Core into the program's row classes, as the till does; each
/// test works in a transaction that it rolls back.
/// </summary>
public class StockFunctionTests
{
    /// <summary>
    /// The till's product list (ListProduitsCaisseBG.xaml.cs remplirprod): every product once, with its
    /// stock at the site asked for.
    /// </summary>
    [Fact]
    public void GetstockListsTheProductsWithTheirStockAtTheSite()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var site2 = (int)db.Insert("sites", new() { ["libelle"] = "test" });
        db.Insert("detfbls", new() { ["fblid"] = db.Header("fbls", site, "fbldate", DateTime.Now), ["produitid"] = produit, ["siteid"] = site, ["qte"] = 5m });
        db.Insert("detfbls", new() { ["fblid"] = db.Header("fbls", site2, "fbldate", DateTime.Now), ["produitid"] = produit, ["siteid"] = site2, ["qte"] = 9m });
        var Mysiteid = site;

        using var context = new Context(db);
        var rows = context.vproduitstocks.FromSql($"select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({Mysiteid})").ToList();

        Assert.Equal(new[] { (5m, site) }, rows.Where(x => x.produitid == produit).Select(x => (x.qtestock, x.siteid)));
    }

    /// <summary>
    /// The till's variant list (ListProduitsCaisse.xaml.cs remplirprod2): the variants of every product
    /// of the picked product's reference (upper-cased), or of the product alone when it has none, each
    /// with its stock at the site.
    /// </summary>
    [Fact]
    public void GetstockprolongeeListsTheVariantsOfTheReferenceWithTheirStock()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents("Ref-1");
        var (other, _) = db.Parents("ref-1");
        var v1 = db.Variant(produit);
        var v2 = db.Variant(other);
        db.Variant(db.Parents("Ref-2").produit);
        db.Insert("detfbls", new() { ["fblid"] = db.Header("fbls", site, "fbldate", DateTime.Now), ["produitid"] = other, ["produit2id"] = v2,
            ["siteid"] = site, ["qte"] = 4m });
        var Mysiteid = site;

        using var context = new Context(db);
        List<(long, decimal)> Variants(string val) => context.vproduit2stocks.FromSql($"select  produitid,produit2code, barcode2, reference, produitlibelle, produitlibellecourt, produitcode, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid, qtestock, siteid, ordree, produit2id, tailleid, taillelibelle, couleurid, couleurlibelle,couleurcode,stockinducator,entreeencour from getstockprolongee({Mysiteid},{produit},{val})")
            .ToList().Select(x => (x.produit2id, x.qtestock)).OrderBy(x => x.produit2id).ToList();

        Assert.Equal(new[] { (v1, 0m), (v2, 4m) }, Variants("REF-1"));
        Assert.Equal(new[] { (v1, 0m) }, Variants(null));
    }

    /// <summary>
    /// The stock a count line records with usestockdepart (inventaireViewModel.AddproduitStockactuel.cs getstockactuel):
    /// the movements dated before the count, for the product with its variants or for one variant.
    /// Npgsql sends these values as EF Core does with the program's legacy timestamps: bigint, integer,
    /// timestamp without time zone.
    /// </summary>
    [Fact]
    public void GetstockbydateidCountsTheMovementsBeforeTheDate()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var variant = db.Variant(produit);
        db.Insert("detfbls", new() { ["fblid"] = db.Header("fbls", site, "fbldate", new DateTime(2024, 3, 1)), ["produitid"] = produit,
            ["siteid"] = site, ["qte"] = 10m });
        db.Insert("detfbls", new() { ["fblid"] = db.Header("fbls", site, "fbldate", new DateTime(2024, 3, 1)), ["produitid"] = produit,
            ["produit2id"] = variant, ["siteid"] = site, ["qte"] = 6m });
        db.Insert("detcbls", new() { ["cblid"] = db.Header("cbls", site, "cbldate", new DateTime(2024, 3, 10)), ["produitid"] = produit,
            ["produit2id"] = variant, ["siteid"] = site, ["qte"] = 2m });

        decimal Stock(string sql, params object[] args) => (decimal)db.Scalar(sql, args);
        const string product = "select getstockbydateid(@p0,@p1,@p2)", withVariant = "select getstockbydateid(@p0,@p1,@p2,@p3)";
        Assert.Equal(new[] { 16m, 14m, 14m, 4m, 0m },
            new[] { Stock(product, produit, site, new DateTime(2024, 3, 5)), Stock(product, produit, site, new DateTime(2024, 3, 11)),
                    Stock(withVariant, produit, 0L, site, new DateTime(2024, 3, 11)), Stock(withVariant, produit, variant, site, new DateTime(2024, 3, 11)),
                    Stock(product, produit, site, new DateTime(2024, 3, 1)) });
    }

    /// <summary>The program's row classes as departmentContext maps them (keyless views).</summary>
    sealed class Context(DbConnection cn) : DbContext
    {
        public DbSet<vproduitstock> vproduitstocks { get; set; }
        public DbSet<vproduit2stock> vproduit2stocks { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(cn);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<vproduitstock>().ToView("vproduitstocks").HasNoKey();
            modelBuilder.Entity<vproduit2stock>().ToView("vproduit2stocks").HasNoKey();
        }
    }
}
