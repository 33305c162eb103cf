/*
 * Gathers one entity change before it is written as a journaltransaction. It keeps the EF Core
 * EntityEntry it was built from, string-keyed dictionaries of old and new values, a list of
 * PropertyEntry items, and the table, user, station, mode and key to record. Callers fill these
 * first. ToAudit then turns them into a journaltransaction, whose modeid Getjournaltransaction
 * later maps to a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;

namespace Galvalia.Model
{
    public class tempjournal
    {
        public Dictionary<string, object> oldValues { get; } =
           new Dictionary<string, object>();
        public Dictionary<string, object> newValues { get; } =
           new Dictionary<string, object>();
        public List<PropertyEntry> temporaryProperties { get; } =
           new List<PropertyEntry>();
        public tempjournal(EntityEntry entry)
        {
            Entry = entry;
        }
        public EntityEntry Entry { get; }
        public string? tablename { get; set; }
        public int userid { get; set; }
        public int? stationid { get; set; }
        public int modeid { get; set; }
        /// <summary>
        /// True once any PropertyEntry has been added to temporaryProperties; an empty list gives
        /// false.
        /// </summary>
        public bool HasTemporaryProperties =>
       temporaryProperties.Any();

        public long keyValues { get; set; }

        /// <summary>
        /// Builds the record from the state at call time, so values added afterwards never reach
        /// it. date is stamped with DateTime.UtcNow when this runs. Each dictionary becomes a JSON
        /// object through Newtonsoft, or null when it is empty, so an entry price mapped to 10
        /// becomes {"price":10}.
        /// </summary>
        public journaltransaction ToAudit()
        {
            var audit = new journaltransaction
            {
                tablename = tablename,
                date = DateTime.UtcNow,
                userid = userid,
                stationid = stationid,
                modeid = modeid,
                keyvalues = keyValues,
                oldvalues = oldValues.Count == 0 ?
                   null : JsonConvert.SerializeObject(oldValues),
                newvalues = newValues.Count == 0 ?
               null : JsonConvert.SerializeObject(newValues),
            };
            return audit;
        }
    }
}
