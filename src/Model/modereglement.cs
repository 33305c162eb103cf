/*
 * Holds labels, a description, a colour code, a priority, visibility and hide switches, a print
 * copy count and a reduction. GetInfo projects a query to copies that also carry libelle3, a
 * combined label built in the query.
 */
using System.Linq;

using System.ComponentModel.DataAnnotations.Schema;


namespace Galvalia.Model
{
    public class modereglement
    {

      
        

        
        public static IQueryable<modereglement> GetInfo(IQueryable<modereglement> query)
        {
            // libelle3 is not a column. When libelle2 is not null it is libelle, a CRLF line
            // break, then libelle2; otherwise it is libelle alone. For example, A and B give
            // A\r\nB. An empty libelle2 gives A followed by a bare line break, since only null is
            // tested.
            return query.Select(x => new modereglement
            {
                modereglementid = x.modereglementid,
                libelle = x.libelle,
                libelle2 = x.libelle2,
                description = x.description,
                priorite = x.priorite,
                couleurcode= x.couleurcode,
                hidevente = x.hidevente,
                hideachat = x.hideachat,
                isvisible = x.isvisible,
                nbprintcopie = x.nbprintcopie,
                reduction = x.reduction,
                libelle3= x.libelle2!=null ? x.libelle+ "\r\n" +x.libelle2 :x.libelle,
                hideincaisse = x.hideincaisse


            });




        }
        
             public int modereglementid { get; set; }

        public string libelle { get; set; }
        public string libelle2 { get; set; }

        public string description { get; set; }
        public string couleurcode { get; set; }

        public int priorite { get; set; }
        public bool isvisible { get; set; }
        public bool hidevente { get; set; }

        public bool hideincaisse { get; set; }

        [NotMapped]
        public string libelle3 { get; set; }
        
        public bool hideachat { get; set; }


        
        public   int nbprintcopie { get; set; }
        /// <summary>
        /// DefaultValue(0) only annotates; reduction is 0 on a new instance because that is the
        /// decimal default.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public decimal  reduction { get; set; }




    }
}
