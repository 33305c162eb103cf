// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the plain PostgreSQL access its reads share, on the program's
// own database. Rows come back as name/value maps, so each answer carries the columns under the names
// of the properties the caller's class deserializes (Newtonsoft matches them by name).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;

namespace UrlwebApi
{
    public sealed class Db
    {
        readonly string connectionString;

        public Db(string connectionString) => this.connectionString = connectionString;

        /// <summary>The rows of sql; a json column is handed back as the object it holds.</summary>
        public List<Dictionary<string, object>> Rows(string sql, Action<NpgsqlParameterCollection> bind = null)
        {
            var rows = new List<Dictionary<string, object>>();
            using var cn = new NpgsqlConnection(connectionString);
            cn.Open();
            using var cmd = new NpgsqlCommand(sql, cn);
            bind?.Invoke(cmd.Parameters);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.Ordinal);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    object v = r.IsDBNull(i) ? null : r.GetValue(i);
                    var type = r.GetDataTypeName(i);
                    if (v is string s && (type == "json" || type == "jsonb")) v = JToken.Parse(s);
                    // A later column of the same name replaces an earlier one (computed over stored).
                    row[r.GetName(i)] = v;
                }
                rows.Add(row);
            }
            return rows;
        }

        public static void Add(NpgsqlParameterCollection p, string name, object value, NpgsqlDbType type) =>
            p.Add(new NpgsqlParameter(name, type) { Value = value ?? DBNull.Value });

        /// <summary>A day sent by the program (Newtonsoft gives Unspecified or Local), as timestamp.</summary>
        public static object Day(DateTime? d) => d == null ? null : DateTime.SpecifyKind(d.Value, DateTimeKind.Unspecified);

        /// <summary>A list filter: null or empty means no filter, as the program's SQL reads it.</summary>
        public static object Ids(IEnumerable<int> ids) => ids == null ? null : new List<int>(ids).ToArray();

        public static object Ids(IEnumerable<int?> ids)
        {
            if (ids == null) return null;
            var list = new List<int>();
            foreach (var id in ids) if (id != null) list.Add(id.Value);
            return list.ToArray();
        }
    }
}
