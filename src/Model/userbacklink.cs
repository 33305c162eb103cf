/*
 * Models a per-user row tied to both a backgrlink and a backlink, with labels, an accorde flag and
 * an ordre value. GetInfo shapes rows as child nodes: ID comes from userbacklinkid and ParentID
 * from backgrlinkid. The three navigation properties stay unset in the projected rows.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{


    public class userbacklink
    {



        /// <summary>
        /// Projects each row as a child node: ParentID is backgrlinkid, so it nests under the
        /// userbackgrlink row of the same backgrlinkid.
        /// </summary>
        public static IQueryable<userbacklink> GetInfo(IQueryable<userbacklink> query)
        {
            try
            {
                // Example: a row with userbacklinkid 12 and backgrlinkid 4 projects to ID 12 and
                // ParentID 4. An exception while composing the query returns null.
                return query.Select(x => new userbacklink
                {
                    ID = x.userbacklinkid,
                    ParentID = x.backgrlinkid,
                    libelle = x.libelle,
                    caption = x.caption,
                    description = x.description,
                    accorde = x.accorde,
                    userid = x.userid,
                    backlinkid = x.backlinkid,
                    ordre = x.ordre
                });
            }
            catch (Exception ex)
            {
                return (null);
            }
        }


        public int userbacklinkid { get; set; }

        public int backgrlinkid { get; set; }
        public virtual backgrlink backgrlink { get; set; }

        public int backlinkid { get; set; }
        public virtual backlink backlink { get; set; }

        public int userid { get; set; }
        public virtual user user { get; set; }


        public string libelle { get; set; }

        public string caption { get; set; }

        public string description { get; set; }

        public bool accorde { get; set; }

        public int ordre { get; set; }



        /// <summary>
        /// Filled only by GetInfo; otherwise it stays 0.
        /// </summary>
        [NotMapped]
        public int ID { get; set; }

        [NotMapped]
        public int ParentID { get; set; }

    }
}
