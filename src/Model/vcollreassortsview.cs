/*
 * Holds one flat reassort listing row: siteexpid with a sitelibelle, a sitedestid stored as text,
 * mode and stock type ids, a confirme flag and two dates. No query helper is declared.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class vcollreassortsview
    {
        public long reassortid { get; set; }

        public int siteexpid { get; set; }

        public string sitelibelle { get; set; }

        public string sitedestid { get; set; }

        public int modeid { get; set; }

        public int typestockid { get; set; }

        public bool confirme { get; set; }

        public DateTime datecreation { get; set; }

        public DateTime datereassort { get; set; }
    }
}
