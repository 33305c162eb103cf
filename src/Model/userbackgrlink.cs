/*
 * Models a per-user row tied to a backgrlink, with its labels, an accorde flag and an ordre value.
 * GetInfo turns rows into tree nodes: ID takes userbackgrlinkid and ParentID is fixed at 0, so
 * every projected row is a root. The backgrlink and user navigations are not copied into the
 * projected rows.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class userbackgrlink
    {


        public static IQueryable<userbackgrlink> GetInfo(IQueryable<userbackgrlink> query)
        {
            try
            {
                // Any exception while composing the query yields null instead of a query.
                return query.Select(x => new userbackgrlink
                {
                    ID = x.userbackgrlinkid,
                    ParentID = 0,
                    libelle = x.libelle,
                    caption = x.caption,
                    description = x.description,
                    backgrlinkid = x.backgrlinkid,
                    userid = x.userid,
                    accorde = x.accorde,
                    ordre = x.ordre
                });
            }
            catch (Exception ex)
            {
                return (null);
            }
        }



        public int userbackgrlinkid { get; set; }

        public int backgrlinkid { get; set; }
        public virtual backgrlink backgrlink { get; set; }

        public int userid { get; set; }
        public virtual user user { get; set; }


        public string libelle { get; set; }

        public string caption { get; set; }

        public string description { get; set; }

        public bool accorde { get; set; }


        public int ordre { get; set; }



        /// <summary>
        /// ID and ParentID are not stored, so rows read without GetInfo leave both at 0.
        /// </summary>
        [NotMapped]
        public int ID { get; set; }

        [NotMapped]
        public int ParentID { get; set; }

    }
}
