/*
 * Records one audited data change, linked to a user and optionally a station.
 * Getjournaltransaction projects a query to copies that carry a readable action label derived from
 * modeid.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;


namespace Galvalia.Model
{
    public class journaltransaction
    {



        public journaltransaction()
        {

        }


        public static IQueryable<journaltransaction> Getjournaltransaction(IQueryable<journaltransaction> query)
        {
            try
            {

                // action is derived from modeid: 2 gives Insertion, 0 Modification, 1 Suppression,
                // and any other code keeps the stored action. For example, modeid 1 yields
                // Suppression.
                return query.Select(x => new journaltransaction
                {
                    journaltransactionid = x.journaltransactionid,
                  
                    tablename = x.tablename,
                    date = x.date,
                    user = x.user,
               
                    userid = x.userid,
                    keyvalues = x.keyvalues,
                    oldvalues = x.oldvalues,
                    newvalues = x.newvalues,
                    modeid = x.modeid,
                   stationid = x.stationid,
                    station = x.station,
                   
                    description = x.description,
                   action =  x.modeid == 2 ? "Insertion" :  x.modeid == 0 ? "Modification" : x.modeid==1 ? "Suppression" : x.action
                 
                   





                });

            }
            catch (Exception)
            {
                // Select only composes a deferred query, so this catch covers errors while
                // building it. Errors raised when the query is enumerated surface at the caller
                // instead.
                return null;
            }


        }

        public long journaltransactionid { get; set; }

        public string tablename { get; set; }



        public DateTime date { get; set; }
       

        public int userid { get; set; }
        public virtual user user { get; set; }
       

        public long keyvalues { get; set; }

        /// <summary>
        /// tempjournal.ToAudit fills oldvalues and newvalues with a JSON object of captured values,
        /// or null when none were captured.
        /// </summary>
        public string? oldvalues { get; set; }

        public string? newvalues { get; set; }

        public int modeid { get; set; }



        public int? stationid { get; set; }
        public virtual station station { get; set; }

        public string description { get; set; }
        /// <summary>
        /// Not a database column; its value comes from the projection above.
        /// </summary>
        [NotMapped]
        public string action { get; set; }




    }
}
