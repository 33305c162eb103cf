using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The database tests' rows, on a connection to the database named by GALVALIA_TEST_DB. Each test
/// works in the transaction <see cref="Open"/> begins, rolled back when the connection is disposed,
/// so it leaves nothing behind.
/// </summary>
static class Db
{
    /// <summary>An open connection inside a new transaction, or null when GALVALIA_TEST_DB is not set.</summary>
    public static NpgsqlConnection Open()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        if (string.IsNullOrEmpty(cs)) return null;
        var cn = new NpgsqlConnection(cs);
        cn.Open();
        cn.BeginTransaction();
        return cn;
    }

    /// <summary>The lowest key of table (its key column: the table's name without the s, then id).</summary>
    public static long Min(this NpgsqlConnection cn, string table) => Convert.ToInt64(cn.Scalar($"select min({table.TrimEnd('s')}id) from {table}"));

    /// <summary>A product on the family, unit and type rows 03-data.sql creates, with the values given.</summary>
    public static long Produit(this NpgsqlConnection cn, Dictionary<string, object> values = null) => cn.Insert("produits", cn.ProduitRow(values));

    /// <summary>The columns of <see cref="Produit"/>'s row.</summary>
    public static Dictionary<string, object> ProduitRow(this NpgsqlConnection cn, Dictionary<string, object> values = null)
    {
        var row = new Dictionary<string, object>
        {
            ["familleid"] = cn.Min("familles"), ["sousfamilleid"] = cn.Min("sousfamilles"), ["taxefamilleid"] = cn.Min("taxefamilles"),
            ["uniteid"] = cn.Min("unites"), ["typeproduitid"] = cn.Min("typeproduits"),
        };
        foreach (var (column, value) in values ?? new()) row[column] = value;
        return row;
    }

    /// <summary>A product for sale of that reference and the first site.</summary>
    public static (long produit, int site) Parents(this NpgsqlConnection cn, string reference = null) =>
        (cn.Produit(new() { ["isvente"] = true, ["reference"] = (object)reference ?? DBNull.Value }), (int)cn.Min("sites"));

    public static long Variant(this NpgsqlConnection cn, long produit) => cn.Insert("produit2s", new() { ["produitid"] = produit,
        ["tailleid"] = cn.Insert("tailles", new()), ["couleurid"] = cn.Insert("couleurs", new()) });

    public static long Client(this NpgsqlConnection cn) => cn.Insert("clients", new() { ["nom"] = "test", ["clientfamilleid"] = cn.Insert("clientfamilles", new()) });

    public static long Supplier(this NpgsqlConnection cn) => cn.Insert("fournisseurs", new() { ["nom"] = "test",
        ["fournisseurfamilleid"] = cn.Insert("fournisseurfamilles", new()) });

    /// <summary>A sales (cbls) or supplier (fbls) delivery note at the site, of that date (etatblid 1: 03-data.sql).</summary>
    public static long Header(this NpgsqlConnection cn, string table, int site, string dateColumn, DateTime date) => cn.Insert(table, new()
    {
        [table == "cbls" ? "clientid" : "fournisseurid"] = table == "cbls" ? cn.Client() : cn.Supplier(),
        ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()), ["etatblid"] = 1, [dateColumn] = date,
    });

    public static long Fbl(this NpgsqlConnection cn, int site) => cn.Header("fbls", site, "fbldate", DateTime.Now);

    /// <summary>The product's stock at the site (its stocks row without variant), 0 without a row.</summary>
    public static decimal Stock(this NpgsqlConnection cn, int site, long produit) =>
        cn.Row("select coalesce((select qtestock from stocks where siteid = @p0 and produitid = @p1 and produit2id is null), 0)", site, produit)[0];

    /// <summary>
    /// Inserts a row into table and returns its key. Every required column (not null, no default) that
    /// values does not give gets 0, false, an empty text or now; the key is the identity column.
    /// </summary>
    public static long Insert(this NpgsqlConnection cn, string table, Dictionary<string, object> values)
    {
        var row = new Dictionary<string, object>();
        string key = null;
        using (var cmd = Command(cn, "select column_name, data_type, is_identity from information_schema.columns " +
            "where table_schema = 'public' and table_name = @p0 and is_nullable = 'NO' and column_default is null", table))
        using (var r = cmd.ExecuteReader())
        {
            while (r.Read())
            {
                if (r.GetString(2) == "YES") { key = r.GetString(0); continue; }
                row[r.GetString(0)] = r.GetString(1) switch
                {
                    "integer" => 0, "bigint" => 0L, "smallint" => (short)0, "numeric" => 0m, "double precision" => 0d, "real" => 0f,
                    "boolean" => false, "text" => "", "interval" => TimeSpan.Zero,
                    var d when d.StartsWith("timestamp") => DateTime.Now,
                    var d => throw new InvalidOperationException($"{table}: no test value for a required {d} column"),
                };
            }
        }
        foreach (var (column, value) in values) row[column] = value;
        var names = row.Keys.ToList();
        return Convert.ToInt64(cn.Scalar($"insert into {table} ({string.Join(", ", names)}) values " +
            $"({string.Join(", ", names.Select((_, i) => "@p" + i))}) returning {key}", names.Select(n => row[n]).ToArray()));
    }

    /// <summary>The first value of the first row, with args as @p0, @p1, ...</summary>
    public static object Scalar(this NpgsqlConnection cn, string sql, params object[] args)
    {
        using var cmd = Command(cn, sql, args);
        return cmd.ExecuteScalar();
    }

    public static void Execute(this NpgsqlConnection cn, string sql, params object[] args)
    {
        using var cmd = Command(cn, sql, args);
        cmd.ExecuteNonQuery();
    }

    /// <summary>The first row, which must exist, as numbers (null as 0), with args as @p0, @p1, ...</summary>
    public static decimal[] Row(this NpgsqlConnection cn, string sql, params object[] args) =>
        cn.Row(sql, args.Select((value, i) => ("p" + i, value)).ToArray());

    /// <summary>The first row, which must exist, as numbers (null as 0), with args named.</summary>
    public static decimal[] Row(this NpgsqlConnection cn, string sql, params (string, object)[] args)
    {
        using var cmd = new NpgsqlCommand(sql, cn);
        foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
        using var r = cmd.ExecuteReader();
        Assert.True(r.Read());
        return Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? 0m : r.GetDecimal(i)).ToArray();
    }

    static NpgsqlCommand Command(NpgsqlConnection cn, string sql, params object[] args)
    {
        var cmd = new NpgsqlCommand(sql, cn);
        for (var i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
        return cmd;
    }
}
