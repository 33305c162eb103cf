/*
 * Carries one aggregated row of net totals and total quantity per zone and product. The row also
 * holds the product code, designation, family names and a detdate.
 */
using System;

namespace Galvalia.Model
{
    public class rotationzoneproduit
    {
        /// <summary>
        /// zoneid is nullable, so a row may belong to no zone.
        /// </summary>
        public int? zoneid { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal totalqte { get; set; }
        public string libellezone { get; set; }

        public long produitid { get; set; }


        public string produitcode { get; set; }
        public string designation { get; set; }
        public string famille { get; set; }
        public string sousfamille { get; set; }
         public System.DateTime detdate { get; set; }
    }
}
