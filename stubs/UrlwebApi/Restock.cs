// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: PUT api/Stock/alimenter-stock-manuel ("Alimentation Stock",
// dispatchingView.btnalimenter_Click), the back-end's own write in the program's database: what each
// site sold yesterday at the till (statdetcticketviews, per product and variant) goes on the pending
// alimentation dispatch (type 1: alimentationstockView opens dispatchingView(1)) from site 101, the
// only sender the screen's save accepts, to that site, written as the screen adds a line by hand
// (dispatchingView.transfert.cs Ajouterligne: dispatching.GetPending, then the line of that product
// and variant set to the quantity, or a new line). The answer holds the number of lines written.
using System;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;

namespace UrlwebApi
{
    public sealed class Restock
    {
        const int Sender = 101, Alimentation = 1;
        readonly string connectionString;

        public Restock(string connectionString) => this.connectionString = connectionString;

        /// <summary>The number of lines written, or null when there was nothing to write.</summary>
        public int? FromYesterdaysSales()
        {
            using var cn = new NpgsqlConnection(connectionString);
            cn.Open();
            using var tx = cn.BeginTransaction();
            var sold = new List<(int site, long produit, long? produit2, decimal qte)>();
            using (var cmd = Command(cn, tx, @"SELECT siteid, produitid, NULLIF(produit2id, 0), sum(qte) FROM statdetcticketviews
                WHERE datedocument >= @d1 AND datedocument < @d2 AND siteid <> @from
                GROUP BY siteid, produitid, NULLIF(produit2id, 0) HAVING sum(qte) > 0 ORDER BY 1, 2, 3",
                ("d1", DateTime.Today.AddDays(-1), NpgsqlDbType.Timestamp), ("d2", DateTime.Today, NpgsqlDbType.Timestamp),
                ("from", Sender, NpgsqlDbType.Integer)))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) sold.Add((r.GetInt32(0), r.GetInt64(1), r.IsDBNull(2) ? null : r.GetInt64(2), r.GetDecimal(3)));

            int written = 0;
            var pending = new Dictionary<int, long>();
            foreach (var (site, produit, produit2, qte) in sold)
            {
                if (!pending.TryGetValue(site, out var dispatching)) pending[site] = dispatching = Pending(cn, tx, site);
                var keys = new (string, object, NpgsqlDbType)[] { ("d", dispatching, NpgsqlDbType.Bigint), ("t", Alimentation, NpgsqlDbType.Integer),
                    ("p", produit, NpgsqlDbType.Bigint), ("p2", produit2, NpgsqlDbType.Bigint), ("q", qte, NpgsqlDbType.Numeric),
                    ("from", Sender, NpgsqlDbType.Integer), ("to", site, NpgsqlDbType.Integer), ("now", DateTime.Now, NpgsqlDbType.Timestamp) };
                object[] line;
                using (var cmd = Command(cn, tx, @"SELECT detdispatchingid, etatdispatchingid FROM detdispatchings
                    WHERE dispatchingid = @d AND typeid = @t AND produitid = @p AND produit2id IS NOT DISTINCT FROM @p2 LIMIT 1", keys))
                using (var r = cmd.ExecuteReader())
                    line = r.Read() ? new object[] { r.GetInt64(0), r.GetInt32(1) } : null;
                if (line != null && (int)line[1] != 0) continue;
                using var write = Command(cn, tx, line != null
                    ? "UPDATE detdispatchings SET qte = @q WHERE detdispatchingid = @id"
                    : @"INSERT INTO detdispatchings (datecreation, dispatchingdate, dispatchingid, siteid, siterecepteurid, produitid, qte,
                        produit2id, ordre, prodid, modeid, etatdispatchingid, typeid)
                      VALUES (@now, @now, @d, @from, @to, @p, @q, @p2,
                        (SELECT count(*) + 1 FROM detdispatchings WHERE dispatchingid = @d), 0, 0, 0, @t)", keys);
                if (line != null) Db.Add(write.Parameters, "id", line[0], NpgsqlDbType.Bigint);
                write.ExecuteNonQuery();
                written++;
            }
            tx.Commit();
            return written == 0 ? null : written;
        }

        /// <summary>dispatching.GetPending: the pending alimentation from 101 to the site, added as the model's constructor fills it when none is.</summary>
        static long Pending(NpgsqlConnection cn, NpgsqlTransaction tx, int site)
        {
            var keys = new (string, object, NpgsqlDbType)[] { ("t", Alimentation, NpgsqlDbType.Integer), ("from", Sender, NpgsqlDbType.Integer),
                ("to", site, NpgsqlDbType.Integer), ("now", DateTime.Now, NpgsqlDbType.Timestamp) };
            using (var cmd = Command(cn, tx, @"SELECT dispatchingid FROM dispatchings
                WHERE etatdispatchingid = 0 AND typeid = @t AND siteid = @from AND siterecepteurid = @to LIMIT 1", keys))
                if (cmd.ExecuteScalar() is long id) return id;
            using var add = Command(cn, tx, @"INSERT INTO dispatchings (siteid, etatdispatchingid, siterecepteurid, dispatchingnumero, confirmer,
                datecreation, dispatchingdate, totalqte, datedebut, datefin, typeid)
                VALUES (@from, 0, @to, 0, false, @now, @now, 0, @now, @now, @t) RETURNING dispatchingid", keys);
            return (long)add.ExecuteScalar();
        }

        static NpgsqlCommand Command(NpgsqlConnection cn, NpgsqlTransaction tx, string sql, params (string name, object value, NpgsqlDbType type)[] args)
        {
            var cmd = new NpgsqlCommand(sql, cn, tx);
            foreach (var (name, value, type) in args) Db.Add(cmd.Parameters, name, value, type);
            return cmd;
        }
    }
}
