/*
 * Models one detail row of a rights profile, pairing a userdroit with a typedroit and two flags,
 * bloque and badge. GetInfo projects each row field by field, including both navigation
 * properties. It returns null if composing the query throws.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;



namespace Galvalia.Model
{
    public class userdroitdet
    {

        public static IQueryable<userdroitdet> GetInfo(IQueryable<userdroitdet> query)
        {
            try
            {
                return query.Select(x => new userdroitdet
                {
                    userdroitdetid = x.userdroitdetid,
                    userdroitid = x.userdroitid,
                    userdroit = x.userdroit,
                    typedroitid = x.typedroitid,
                    typedroit = x.typedroit,
                    bloque = x.bloque,
                    badge = x.badge
                });
            }
            catch (Exception ex)
            {
                return (null);
            }
        }




        public int userdroitdetid { get; set; }

        public int userdroitid { get; set; }
        public userdroit userdroit { get; set; }

        public int typedroitid { get; set; }
        public typedroit typedroit { get; set; }

        /// <summary>
        /// Both flags default to false for a row built in code.
        /// </summary>
        public bool bloque { get; set; }

        public bool badge { get; set; }



    }
}
