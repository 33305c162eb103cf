/*
 * Holds one configuration entry for a caisse: a text value with its value type, the page it
 * appears on, a display order and a tooltip.
 */
namespace Galvalia.Model
{
    public class caisseconfig
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int caisseconfigid { get; set; }
        public string libelle { get; set; }
        public string caption { get; set; }
        public int caisseid { get; set; }
        public virtual caisse caisse { get; set; }
        public string value { get; set; }
        public int typevalueid { get; set; }
        public int pageid { get; set; }
        public string pagelibelle { get; set; }
        public int typeaffichage { get; set; }
        /// <summary>
        /// tablename, tableid and tablelibelle point to another table and row. tableid is nullable,
        /// so an entry may point to no row.
        /// </summary>
        public string tablename { get; set; }
        public long? tableid { get; set; }
        public string tablelibelle { get; set; }
        public int ordreaffichage { get; set; }
        public string libelletooltip { get; set; }
        public string description { get; set; }
    }

   
   
}
