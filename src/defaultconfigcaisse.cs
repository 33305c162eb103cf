/*
 * Holds one default configuration parameter for a caisse, with one value slot per type (int, long,
 * string, bool, decimal) and paramtype as text; nothing here decides which slot is meaningful.
 * GetdefaultconfigcaisseInfo projects a query into fresh instances copying every property,
 * including the sectionconfigs and caisse references.
 */
using System.Data;
using System.Windows;
using Galvalia.Model;
using System.Linq;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;
using System.Linq.Expressions;



namespace Galvalia
{
    public class defaultconfigcaisse
    {
        public static IQueryable<defaultconfigcaisse> GetdefaultconfigcaisseInfo(IQueryable<defaultconfigcaisse> query)
        {
            // Unlike the GetInfo methods of the other classes, there is no try/catch here, so an
            // error while building the query reaches the caller instead of becoming null. The
            // query is deferred and nothing runs until it is enumerated.
            return query.Select(x => new defaultconfigcaisse
            {
                defaultconfigcaisseid = x.defaultconfigcaisseid,
                paramboolvalue = x.paramboolvalue,
                paramdecimalvalue = x.paramdecimalvalue,
                paramintvalue = x.paramintvalue,
                paramlongvalue = x.paramlongvalue,
                paramstringvalue = x.paramstringvalue,
                paramlibelle = x.paramlibelle,
                paramname = x.paramname,
                paramtype = x.paramtype,
                sectionconfigid = x.sectionconfigid,
                sectionconfigs = x.sectionconfigs,
                caisse = x.caisse,
                caisseid = x.caisseid
               
            });
        }

        public int defaultconfigcaisseid { get; set; }
        public string paramname { get; set; }
        

        public int paramintvalue { get; set; }
        public long paramlongvalue { get; set; }
        public string paramstringvalue { get; set; }
        public bool  paramboolvalue { get; set; }
        public decimal  paramdecimalvalue { get; set; }
        public string paramlibelle { get; set; }
        public int sectionconfigid { get; set; }
        public sectionconfig sectionconfigs { get; set; }
        /// <summary>
        /// paramtype is free text; nothing checks it against the value slot actually filled.
        /// </summary>
        public string paramtype { get; set; }
        public int caisseid { get; set; }
        public virtual caisse caisse { get; set; }

    }
}
