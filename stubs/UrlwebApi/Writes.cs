// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the two writes of the payments list (ApiClient), done in the
// program's database: DELETE api/creglement removes the payments as the list's local path does
// (creglementCollectionViewModel.DeleteCreglements: their cretenues, then the payments, in one
// transaction); PUT api/creglement/status sets the status of the payments chosen
// (creglementcollectionview's status menu, which has no local path).
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;

namespace UrlwebApi
{
    public sealed class Writes
    {
        readonly string connectionString;

        public Writes(string connectionString) => this.connectionString = connectionString;

        public class StatusChange
        {
            public List<long> ids { get; set; }
            public int newStatusId { get; set; }
        }

        public void DeleteCreglements(List<long> ids)
        {
            if (ids == null || ids.Count == 0) return;
            using var cn = new NpgsqlConnection(connectionString);
            cn.Open();
            using var tx = cn.BeginTransaction();
            foreach (var sql in new[] { "DELETE FROM cretenues WHERE creglementid = ANY (@ids)", "DELETE FROM creglements WHERE creglementid = ANY (@ids)" })
            {
                using var cmd = new NpgsqlCommand(sql, cn, tx);
                Db.Add(cmd.Parameters, "ids", ids.ToArray(), NpgsqlDbType.Array | NpgsqlDbType.Bigint);
                cmd.ExecuteNonQuery();
            }
            tx.Commit();
        }

        public void UpdateStatus(StatusChange change)
        {
            using var cn = new NpgsqlConnection(connectionString);
            cn.Open();
            using var cmd = new NpgsqlCommand("UPDATE creglements SET statusreglementid = @s WHERE creglementid = ANY (@ids)", cn);
            Db.Add(cmd.Parameters, "s", change.newStatusId, NpgsqlDbType.Integer);
            Db.Add(cmd.Parameters, "ids", (change.ids ?? new List<long>()).ToArray(), NpgsqlDbType.Array | NpgsqlDbType.Bigint);
            cmd.ExecuteNonQuery();
        }
    }
}
