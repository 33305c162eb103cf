/*
 * Models a per-user entry with label, description, enabled, visible and group flags and two colour
 * strings. backlinkid may be null. The backlink navigation is protected, so outside code sees only
 * the id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class userlink
    {
        public int userlinkid { get; set; }

        public string libelle { get; set; }


        public int? backlinkid { get; set; }
        protected virtual backlink backlink { get; set; }


        public string description { get; set; }

        public int userid { get; set; }
        public virtual user user { get; set; }

        public bool isenabled { get; set; }

        public bool isvisible { get; set; }

        public string backcolor { get; set; }
        public string forecolor { get; set; }

        public bool isgroupe { get; set; }







    }
}
