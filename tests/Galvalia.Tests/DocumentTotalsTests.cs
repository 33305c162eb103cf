using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The header totals that src/Database/04-totals.sql keeps from the lines and the payments, in the
/// database named by GALVALIA_TEST_DB (skipped when it is not set). Each test works in a transaction
/// that it rolls back, so it leaves nothing behind.
/// </summary>
public class DocumentTotalsTests
{
    /// <summary>
    /// A till ticket of two lines shows its total to pay, and a payment made as the till makes it (a
    /// creglements row plus a creglementdets row naming the ticket, typeid 1) brings it down.
    /// </summary>
    [Fact]
    public void TicketTotalAndAmountDueFollowItsLinesAndPayment()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        if (string.IsNullOrEmpty(cs)) return;
        using var cn = new NpgsqlConnection(cs);
        cn.Open();
        using var tx = cn.BeginTransaction();
        var (client, produit, modepiece, site) = Parents(cn);
        var ticket = Insert(cn, "ctickets", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatblid"] = Insert(cn, "etatbls", new() { ["libelle"] = "test" }) });
        // 2 x 10.000 HT at 19 % with a 10 % line discount, and 1 x 5.000 without tax
        Insert(cn, "detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m,
            ["totalht"] = 20m, ["remise"] = 10m, ["totalhtnet"] = 18m, ["tva"] = 19m, ["vtva"] = 3.42m, ["totalttc"] = 23.8m, ["totalttcnet"] = 21.42m });
        Insert(cn, "detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 5m, ["totalhtnet"] = 5m, ["totalttc"] = 5m, ["totalttcnet"] = 5m });

        var t = Row(cn, "select totalqte, totalttc, acompte, netapayer, totalavremise, vremise from ctickets where cticketid = @id", ticket);
        Assert.Equal(new[] { 3m, 26.42m, 0m, 26.42m, 28.8m, 2.38m }, t);

        var payment = Insert(cn, "creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 1, ["montant"] = 20m,
            ["montantnet"] = 20m, ["modereglementid"] = Insert(cn, "modereglements", new()),
            ["statusreglementid"] = Insert(cn, "statusreglements", new() { ["libelle"] = "test" }),
            ["agencebid"] = Insert(cn, "agencebs", new()) });
        Insert(cn, "creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 1,
            ["documentid"] = ticket, ["montant"] = 20m });

        t = Row(cn, "select totalttc, acompte, netapayer from ctickets where cticketid = @id", ticket);
        Assert.Equal(new[] { 26.42m, 20m, 6.42m }, t);
        tx.Rollback();
    }

    /// <summary>
    /// An invoice whose global discount of 10 % is spread over its lines reports it on the header
    /// (HT before and after, the discount amount and rate), adds the stamp duty to its total, and
    /// takes off what has been paid on it (typeid 0) and its exceptional discount from the net to pay.
    /// </summary>
    [Fact]
    public void InvoiceTotalsShowItsGlobalDiscountStampAndPayment()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        if (string.IsNullOrEmpty(cs)) return;
        using var cn = new NpgsqlConnection(cs);
        cn.Open();
        using var tx = cn.BeginTransaction();
        var (client, produit, modepiece, site) = Parents(cn);
        var facture = Insert(cn, "cfactures", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatfactureid"] = Insert(cn, "etatfactures", new() { ["libelle"] = "test" }),
            ["droittimbre"] = 1m, ["vremiseexcep"] = 3m });
        // 100 HT -> 90 after the 10 %, DC 1 % = 0.9, TVA 19 % on 90.9 = 17.271; 50 HT -> 45 without tax
        Insert(cn, "detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 4m,
            ["totalht"] = 100m, ["remise"] = 10m, ["totalhtnet"] = 90m, ["taxe1"] = 1m, ["vtaxe1"] = 0.9m, ["tva"] = 19m,
            ["vtva"] = 17.271m, ["totalttc"] = 121.38m, ["totalttcnet"] = 108.171m });
        Insert(cn, "detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 50m, ["remise"] = 10m, ["totalhtnet"] = 45m, ["totalttc"] = 50m, ["totalttcnet"] = 45m });

        var f = Row(cn, "select totalbrutht, totalnetht, vremise, remise, totaldc, totaltva, totalttc, netapayer from cfactures where cfactureid = @id", facture);
        Assert.Equal(new[] { 150m, 135m, 15m, 10m, 0.9m, 17.271m, 154.171m, 151.171m }, f);

        Insert(cn, "creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 0, ["documentid"] = facture,
            ["montant"] = 100m, ["montantnet"] = 100m, ["modereglementid"] = Insert(cn, "modereglements", new()),
            ["statusreglementid"] = Insert(cn, "statusreglements", new() { ["libelle"] = "test" }),
            ["agencebid"] = Insert(cn, "agencebs", new()) });

        f = Row(cn, "select acompte, netapayer from cfactures where cfactureid = @id", facture);
        Assert.Equal(new[] { 100m, 51.171m }, f);
        tx.Rollback();
    }

    /// <summary>A client, a product (on the family rows 03-data.sql creates), a piece mode and the site.</summary>
    static (long client, long produit, long modepiece, long site) Parents(NpgsqlConnection cn)
    {
        long Min(string sql) => Convert.ToInt64(new NpgsqlCommand(sql, cn).ExecuteScalar());
        var site = Min("select min(siteid) from sites");
        var client = Insert(cn, "clients", new() { ["nom"] = "test", ["clientfamilleid"] = Insert(cn, "clientfamilles", new()) });
        var produit = Insert(cn, "produits", new()
        {
            ["familleid"] = Min("select min(familleid) from familles"), ["sousfamilleid"] = Min("select min(sousfamilleid) from sousfamilles"),
            ["taxefamilleid"] = Min("select min(taxefamilleid) from taxefamilles"), ["uniteid"] = Min("select min(uniteid) from unites"),
            ["typeproduitid"] = Min("select min(typeproduitid) from typeproduits"),
        });
        return (client, produit, Insert(cn, "modepieces", new()), site);
    }

    /// <summary>
    /// Inserts a row into table and returns its key. Every required column (not null, no default) that
    /// values does not give gets 0, false, an empty text or now; the key is the identity column.
    /// </summary>
    static long Insert(NpgsqlConnection cn, string table, Dictionary<string, object> values)
    {
        var row = new Dictionary<string, object>();
        string key = null;
        using (var cmd = new NpgsqlCommand("select column_name, data_type, is_identity from information_schema.columns " +
            "where table_schema = 'public' and table_name = @t and is_nullable = 'NO' and column_default is null", cn))
        {
            cmd.Parameters.AddWithValue("t", table);
            using var r = cmd.ExecuteReader();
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
        using var insert = new NpgsqlCommand($"insert into {table} ({string.Join(", ", names)}) values " +
            $"({string.Join(", ", names.Select((_, i) => "@p" + i))}) returning {key}", cn);
        for (var i = 0; i < names.Count; i++) insert.Parameters.AddWithValue("p" + i, row[names[i]]);
        return Convert.ToInt64(insert.ExecuteScalar());
    }

    static decimal[] Row(NpgsqlConnection cn, string sql, long id)
    {
        using var cmd = new NpgsqlCommand(sql, cn);
        cmd.Parameters.AddWithValue("id", id);
        using var r = cmd.ExecuteReader();
        Assert.True(r.Read());
        return Enumerable.Range(0, r.FieldCount).Select(i => r.GetDecimal(i)).ToArray();
    }
}
