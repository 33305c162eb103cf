/*
 * Stock row that links stock, produit, produit2 and site, with quantity figures and their
 * calculated counterparts. The constructor gives a new row siteid 100 and zero in each stock,
 * virtuel, reserve and in-progress quantity, so a fresh row starts at zero throughout.
 */
using System;
using System.ComponentModel;


namespace Galvalia.Model
{
    public class stock2
    {
        public stock2()
        {
            siteid = 100;
            qtestock = 0;
            stockvirtuel = 0;
            stockreserve=0;
            qtestockcalcule = 0;
            entreeencour = 0;
            entreeencourcalcule = 0;
            sorieencour = 0;
            sorieencourcalcule = 0;
            stockvirtuelcalcule=0;
        }
        public long stock2id { get; set; }
        public long stockid { get; set; }
        public virtual stock stock { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public long produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public Int32 siteid { get; set; }
        public virtual site site { get; set; }
        public decimal qtestock { get; set; }
        
        /// <summary>
        /// The constructor does not set datedepart, so a new row holds DateTime.MinValue until it
        /// is assigned.
        /// </summary>
        public DateTime datedepart { get; set; }
        public decimal qtedepart { get; set; }
        public decimal qteentree { get; set; }
        public decimal qtesortie { get; set; }
        public decimal entreeencour { get; set; }
        public decimal sorieencour { get; set; }

        /// <summary>
        /// DefaultValue only records metadata for designers and serializers and does not assign the
        /// property; the zero a new row holds comes from the constructor.
        /// </summary>
        [DefaultValue(0)]
        public decimal stockvirtuel { get; set; }
        [DefaultValue(0)]
        public decimal stockreserve { get; set; }
        [DefaultValue(0)]
        public decimal stockvirtuelcalcule { get; set; }
        [DefaultValue(0)]
        public decimal qtestockcalcule { get; set; }
        [DefaultValue(0)]
        public decimal entreeencourcalcule { get; set; }
        [DefaultValue(0)]
        public decimal sorieencourcalcule { get; set; }
        
    }
}
