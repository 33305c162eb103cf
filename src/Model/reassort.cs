/*
 * Records a reassort from the siteexp site toward sitedestid, with creation and reassort dates, a
 * mode, a stock type and a confirmed flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class reassort
    {
        /// <summary>
        /// Both dates start at now, and the sending site defaults to mydbinit.mysite, which must be
        /// set first.
        /// </summary>
        public reassort()
        {
            datecreation = DateTime.Now;
            datereassort = DateTime.Now;
            siteexpid = mydbinit.mysite.siteid;
        }

        public long reassortid { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datereassort { get; set; }
        public int siteexpid { get; set; }
        public site siteexp { get; set; }
        public string sitedestid { get; set; }
        public int modeid { get; set; }
        public int typestockid { get; set; }
        public bool confirme { get; set; }
    }
}
