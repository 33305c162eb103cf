/*
 * A row of a gamme2 list holding a colour id, its label stored on the row itself, an order
 * position and a description.
 */
using System.Linq.Expressions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detgamme2
    {

        [Key]
        public int detgamme2id { get; set; }

        public int couleurid { get; set; }
        /// <summary>
        /// Validation rejects a null or empty label.
        /// </summary>
        [Required]
        public string couleurlibelle { get; set; }

        public int gamme2id { get; set; }
        public virtual gamme2 gamme2 { get; set; }

        [DefaultValue(0)]
        public int ordree { get; set; }
        public string description { get; set; }
    }
}
