/*
 * Holds one named configuration parameter, with slots for int, long, string and bool values, and
 * narrows a query of such parameters to one category. GetInfo is the only logic here.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class defaultconfig
    {
        /// <summary>
        /// Copies only the id, the string name and value, the bool value, typeid and paramtypeid,
        /// so the int and long fields stay at their defaults. It keeps rows whose typeid is 100 and
        /// sorts them by string value. Nothing runs until the caller enumerates the query.
        /// </summary>
        public static IQueryable<Galvalia.Model.defaultconfig> GetInfo(IQueryable<Galvalia.Model.defaultconfig> query)
        {
            return query.Select(x => new Galvalia.Model.defaultconfig
            { 
                defaultconfigid = x.defaultconfigid,
                paramstringname = x.paramstringname,
                paramstringvalue = x.paramstringvalue,
                paramboolvalue = x.paramboolvalue,
                typeid = x.typeid,
                paramtypeid = x.paramtypeid,
            }).Where(x=>x.typeid == 100).OrderBy(x => x.paramstringvalue);
        }
        public int defaultconfigid { get; set; }
        public string? paramintname { get; set; }
        public int paramintvalue { get; set; }
        public string? paramlongname { get; set; }
        public long paramlongvalue { get; set; }
        public string paramstringname { get; set; }
        public string? paramstringvalue { get; set; }
        public int typeid { get; set; }

        public string? paramboolname { get; set; }
        public bool paramboolvalue { get; set; }
        public string? paramname { get; set; }
        public string? paramtypeid { get; set; }
        public string? paramvalue { get; set; }

    }
}
