/*
 * Describes a report definition with its type. GetmasterreportInfo projects a query to the id,
 * label, description and type fields, sorted by reporttypeid and then libelle.
 */
using System.Linq;



namespace Galvalia.Model
{
    public class masterreport
    {
        public static IQueryable<masterreport> GetmasterreportInfo(IQueryable<masterreport> query)
        {

            // datasource, texteformat and arriereplan are not copied. For example, (reporttypeid,
            // libelle) rows (2,B), (1,Z), (1,A) come back as (1,A), (1,Z), (2,B).
            return query.Select(x => new masterreport
            {
                masterreportid = x.masterreportid,
                libelle = x.libelle,
                description= x.description,
                reporttype= x.reporttype,
                reporttypeid= x.reporttypeid,
                



            }).OrderBy(x => x.reporttypeid).ThenBy(x => x.libelle);




        }

        public int masterreportid { get; set; }
        
        public string libelle { get; set; }
        public string description { get; set; }

        


        public string datasource { get; set; }
        public int reporttypeid { get; set; }
        
        public reporttype reporttype { get; set; }



        public string texteformat { get; set; }




        public bool arriereplan { get; set; }





    }
}
