using System.Data.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The loggedactions rows that src/Database/08-audit.sql writes for the tables the transaction journal
/// offers, in the database named by GALVALIA_TEST_DB (skipped when it is not set), read back as the
/// journal screens read them: listed through EF Core by the screen's date filter, table name and action
/// (journaltransactionsviewModel filterplanningprod and remplir_griddet), their fields parsed from
/// originaldata/newdata as gridControl_SelectedItemChanged parses them (that method takes the grid, a
/// WPF type, so its parsing is repeated here). Each test rolls its rows back.
/// </summary>
public class AuditTrailTests
{
    /// <summary>
    /// A product inserted, renamed and deleted gives the journal an I, a U and a D row on "produits",
    /// keyed by the product's id, in the transaction and as the user that made them; the insert shows
    /// only new values, the update both (the renamed field only in changedfields), the delete only old
    /// ones. An update that changes nothing writes no row.
    /// </summary>
    [Fact]
    public void ProductInsertUpdateDeleteListTheirChanges()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var produit = cn.Produit(new() { ["produitlibelle"] = "Vis" });
        cn.Execute("update produits set produitlibelle = 'Vis 6' where produitid = @p0", produit);
        cn.Execute("update produits set produitlibelle = 'Vis 6' where produitid = @p0", produit);
        cn.Execute("delete from produits where produitid = @p0", produit);

        var rows = Journal(cn, "produits").Where(x => x.keyid == produit.ToString()).ToList();
        Assert.Equal(new[] { ("D", "Suppression"), ("U", "Modification"), ("I", "Insertion") }, rows.Select(x => (x.modeaction, x.modelibelle)));
        var (transaction, user) = ((long)cn.Scalar("select txid_current()"), (string)cn.Scalar("select session_user::text"));
        Assert.All(rows, x => Assert.Equal((transaction, user, "public", "produitid"), (x.transactionid, x.username, x.schemaname, x.keyname)));

        Assert.Equal(("", "Vis"), Fields(rows[2])["produitlibelle"]);
        Assert.Equal(("Vis", "Vis 6"), Fields(rows[1])["produitlibelle"]);
        Assert.Equal(new[] { "produitlibelle" }, JObject.Parse(rows[1].changedfields).Properties().Select(p => p.Name));
        Assert.Equal((produit.ToString(), ""), Fields(rows[0])["produitid"]);
    }

    /// <summary>
    /// A delivery note line inserted, changed and deleted gives three "detcbls" rows that name the note
    /// by parentkeyid, as the note window's journal finds them (journaltransactionbytableView: detailname
    /// and parentkeyid == the note's key); the line's quantity change shows old and new.
    /// </summary>
    [Fact]
    public void DocumentLineRowsNameTheirDocument()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var cbl = cn.Header("cbls", site, "cbldate", DateTime.Now);
        var line = cn.Insert("detcbls", new() { ["cblid"] = cbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m });
        cn.Execute("update detcbls set qte = 5 where detcblid = @p0", line);
        cn.Execute("delete from detcbls where detcblid = @p0", line);

        var rows = Journal(cn, "detcbls").Where(x => x.parentkeyid == cbl.ToString()).ToList();
        Assert.Equal(new[] { "D", "U", "I" }, rows.Select(x => x.modeaction));
        Assert.All(rows, x => Assert.Equal(line.ToString(), x.keyid));
        Assert.Equal(("", "2"), Fields(rows[2])["qte"]);
        Assert.Equal(("2", "5"), Fields(rows[1])["qte"]);
        Assert.Equal((cbl.ToString(), ""), Fields(rows[0])["cblid"]);
    }

    /// <summary>
    /// The screen's list: today's rows (both dates today, as the screen starts), of that table, newest
    /// first.
    /// </summary>
    static List<loggedaction> Journal(DbConnection cn, string table)
    {
        DateTime? datedebut = DateTime.Now.Date, datefin = DateTime.Now.Date;
        using var context = new Context(cn);
        var list = context.loggedactions.Where(m => m.actiondate >= Convert.ToDateTime(datedebut).Date && m.actiondate.Date <= Convert.ToDateTime(datefin).Date)
            .OrderByDescending(x => x.loggedactionid).ToList();
        return list.FindAll(x => x.tablename == table).OrderByDescending(x => x.loggedactionid).ToList();
    }

    /// <summary>Each field as gridControl_SelectedItemChanged reads it: (old, new), by action.</summary>
    static Dictionary<string, (string old, string @new)> Fields(loggedaction arow)
    {
        var fields = new Dictionary<string, (string, string)>();
        if (arow.modeaction == "D")
        {
            JObject orijsoncontent = JObject.Parse(arow.originaldata);
            foreach (string key in orijsoncontent.Properties().Select(p => p.Name))
                fields[key] = (orijsoncontent[key].Value<string>(), "");
        }
        else if (arow.modeaction == "I")
        {
            JObject newjsoncontent = JObject.Parse(arow.newdata);
            foreach (string key in newjsoncontent.Properties().Select(p => p.Name))
                fields[key] = ("", newjsoncontent[key].Value<string>());
        }
        else if (arow.modeaction == "U")
        {
            JObject newjsoncontent = JObject.Parse(arow.newdata);
            JObject orijsoncontent = JObject.Parse(arow.originaldata);
            foreach (string key in newjsoncontent.Properties().Select(p => p.Name))
                fields[key] = (orijsoncontent[key].Value<string>(), newjsoncontent[key].Value<string>());
        }
        return fields;
    }

    /// <summary>
    /// The program's loggedaction rows, on the test's connection (inside its transaction). The program
    /// maps DateTime to timestamp without time zone through Npgsql's legacy timestamp switch
    /// (departmentcontext.ConnexionSchema.cs), which this test process does not set: the column says it instead.
    /// </summary>
    sealed class Context(DbConnection cn) : DbContext
    {
        public DbSet<loggedaction> loggedactions { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(cn);

        protected override void OnModelCreating(ModelBuilder modelBuilder) =>
            modelBuilder.Entity<loggedaction>(e =>
            {
                e.ToTable("loggedactions").HasKey(x => x.loggedactionid);
                e.Property(x => x.actiondate).HasColumnType("timestamp without time zone");
            });
    }
}
