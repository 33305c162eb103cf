/*
 * Defines two entity classes for units. unite holds the names of the storage, purchase, sale and
 * production units, with purchase and sale coefficients. unitevente holds a sale-unit label, a
 * quantity per unit, a production coefficient and a production label. Both classes carry a bloque
 * flag.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class unite
    {
        /// <summary>
        /// The database generates this key on insert, so a new record keeps uniteid at 0 until it
        /// is saved.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int uniteid { get; set; }
        [Required]
        public string unitestockage { get; set; }
        [Required]
        public string uniteachat { get; set; }
        /// <summary>
        /// DefaultValue is only metadata, but decimal already starts at 0, so a new instance
        /// matches it.
        /// </summary>
        [DefaultValue(0)]
        public decimal coefachat { get; set; }
        [Required]
        public string unitevente { get; set; }
        [DefaultValue(0)]
        public decimal coefvente { get; set; }
        public string uniteproduction { get; set; }
        public string description { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
    }

    public class unitevente
    {
        [Key]
        public int uniteventeid { get; set; }
        [Required]
        public string libelle { get; set; }
        [DefaultValue(1)]
        public decimal qtebyunite { get; set; }
        [DefaultValue(1)]
        public decimal coefprod { get; set; }
        public string libelleproduction { get; set; }
        [DefaultValue(false)]
        public bool bloque { get; set; }
    }
}
