/*
 * Describes a report definition row and offers a lookup of its row spacing by report id. The
 * lookup falls back to 5 when no report matches, and the constructor seeds the same 5.
 */
using System.Linq;

namespace Galvalia.Model
{
    public  class report
    {
        public report()
        {
            this.rowsspacing = 5;
        }
        /// <summary>
        /// Projects only id and spacing, filters on the id and takes the first match. The ??
        /// applies only when no row matches, so a stored 0 comes back as 0; for example, id 9
        /// absent gives 5.
        /// </summary>
        public static int GetReportInfo(IQueryable<report> query,int reportid)
        {
           return  query.Select(x => new report()
            {
                reportid=x.reportid,
                rowsspacing=x.rowsspacing
            }).Where(x => x.reportid == reportid).FirstOrDefault()?.rowsspacing ?? 5;
        }
        public int reportid { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string reportlibelle { get; set; }
        public string report_type { get; set; }
        public string report_source { get; set; }
        public string entete_Height { get; set; }
        public string  entete_Width { get; set; }
        public bool isinactif { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool ispiece_comptable { get; set; }
        [System.ComponentModel.DefaultValue(5)]
        public int rowsspacing { get; set; }
    }
}
