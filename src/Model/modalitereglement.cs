/*
 * Holds two labels, a priority, a colour code and two hide switches. GetInfo projects a query to
 * copies of all seven properties.
 */
using System.Linq;


namespace Galvalia.Model
{
    public class modalitereglement
    {

        

        
        public static IQueryable<modalitereglement> GetInfo(IQueryable<modalitereglement> query)
        {
            return query.Select(x => new modalitereglement
            {
                modalitereglementid = x.modalitereglementid,
                libelle = x.libelle,
                libelle2 = x.libelle2,
                priorite = x.priorite,
                couleurcode = x.couleurcode,
                hidevente = x.hidevente,
                hideachat = x.hideachat
                



            });




        }
        
             public int modalitereglementid { get; set; }

        public string libelle { get; set; }

        public string libelle2 { get; set; }

        /// <summary>
        /// Free text; nothing here checks its format.
        /// </summary>
        public string couleurcode { get; set; }

        public int priorite { get; set; }
        
        
        public bool hidevente { get; set; }
        public bool hideachat { get; set; }



    }
}
