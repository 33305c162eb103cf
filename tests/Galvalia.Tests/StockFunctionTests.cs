using System.Data.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Npgsql;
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

        var rows = db.Context().vproduitstocks.FromSql($"select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({Mysiteid})").ToList();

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

        List<(long, decimal)> Variants(string val) => db.Context().vproduit2stocks.FromSql($"select  produitid,produit2code, barcode2, reference, produitlibelle, produitlibellecourt, produitcode, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid, qtestock, siteid, ordree, produit2id, tailleid, taillelibelle, couleurid, couleurlibelle,couleurcode,stockinducator,entreeencour from getstockprolongee({Mysiteid},{produit},{val})")
            .ToList().Select(x => (x.produit2id, x.qtestock)).OrderBy(x => x.produit2id).ToList();

        Assert.Equal(new[] { (v1, 0m), (v2, 4m) }, Variants("REF-1"));
        Assert.Equal(new[] { (v1, 0m) }, Variants(null));
    }

    /// <summary>
    /// The stock a count line records with usestockdepart (inventaireViewModel.3.cs getstockactuel):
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

    /// <summary>A connection and transaction on GALVALIA_TEST_DB, rolled back when disposed.</summary>
    sealed class Db : IDisposable
    {
        readonly NpgsqlConnection cn;
        readonly NpgsqlTransaction tx;
        readonly List<Context> contexts = new();

        Db(string cs)
        {
            cn = new NpgsqlConnection(cs);
            cn.Open();
            tx = cn.BeginTransaction();
        }

        public static Db Open()
        {
            var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
            return string.IsNullOrEmpty(cs) ? null : new Db(cs);
        }

        public void Dispose()
        {
            contexts.ForEach(c => c.Dispose());
            tx.Rollback();
            cn.Dispose();
        }

        /// <summary>An EF Core context on this connection, inside the transaction.</summary>
        public Context Context()
        {
            var context = new Context(cn);
            context.Database.UseTransaction(tx);
            contexts.Add(context);
            return context;
        }

        /// <summary>A product of that reference (on the family rows 03-data.sql creates) and the site.</summary>
        public (long produit, int site) Parents(string reference = null)
        {
            long Min(string table, string column) => Convert.ToInt64(Scalar($"select min({column}) from {table}"));
            var produit = Insert("produits", new()
            {
                ["familleid"] = Min("familles", "familleid"), ["sousfamilleid"] = Min("sousfamilles", "sousfamilleid"),
                ["taxefamilleid"] = Min("taxefamilles", "taxefamilleid"), ["uniteid"] = Min("unites", "uniteid"),
                ["typeproduitid"] = Min("typeproduits", "typeproduitid"), ["isvente"] = true, ["reference"] = (object)reference ?? DBNull.Value,
            });
            return (produit, (int)Min("sites", "siteid"));
        }

        public long Variant(long produit) => Insert("produit2s", new() { ["produitid"] = produit, ["tailleid"] = Insert("tailles", new()),
            ["couleurid"] = Insert("couleurs", new()) });

        /// <summary>A sales (cbls) or supplier (fbls) delivery note at the site, of that date (etatblid 1: 03-data.sql).</summary>
        public long Header(string table, int site, string dateColumn, DateTime date) => Insert(table, new()
        {
            [table == "cbls" ? "clientid" : "fournisseurid"] = table == "cbls"
                ? Insert("clients", new() { ["nom"] = "test", ["clientfamilleid"] = Insert("clientfamilles", new()) })
                : Insert("fournisseurs", new() { ["nom"] = "test", ["fournisseurfamilleid"] = Insert("fournisseurfamilles", new()) }),
            ["siteid"] = site, ["modepieceid"] = Insert("modepieces", new()), ["etatblid"] = 1, [dateColumn] = date,
        });

        /// <summary>
        /// Inserts a row into table and returns its key. Every required column (not null, no default) that
        /// values does not give gets 0, false, an empty text or now; the key is the identity column.
        /// </summary>
        public long Insert(string table, Dictionary<string, object> values)
        {
            var row = new Dictionary<string, object>();
            string key = null;
            using (var cmd = Command("select column_name, data_type, is_identity from information_schema.columns " +
                "where table_schema = 'public' and table_name = @p0 and is_nullable = 'NO' and column_default is null", table))
            using (var r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    if (r.GetString(2) == "YES") { key = r.GetString(0); continue; }
                    row[r.GetString(0)] = r.GetString(1) switch
                    {
                        "integer" => 0, "bigint" => 0L, "smallint" => (short)0, "numeric" => 0m, "double precision" => 0d, "real" => 0f,
                        "boolean" => false, "text" => "",
                        var d when d.StartsWith("timestamp") => DateTime.Now,
                        var d => throw new InvalidOperationException($"{table}: no test value for a required {d} column"),
                    };
                }
            }
            foreach (var (column, value) in values) row[column] = value;
            var names = row.Keys.ToList();
            return Convert.ToInt64(Scalar($"insert into {table} ({string.Join(", ", names)}) values " +
                $"({string.Join(", ", names.Select((_, i) => "@p" + i))}) returning {key}", names.Select(n => row[n]).ToArray()));
        }

        public object Scalar(string sql, params object[] args)
        {
            using var cmd = Command(sql, args);
            return cmd.ExecuteScalar();
        }

        NpgsqlCommand Command(string sql, params object[] args)
        {
            var cmd = new NpgsqlCommand(sql, cn, tx);
            for (var i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
            return cmd;
        }
    }
}
