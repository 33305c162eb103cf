/*
 * Stores one configurable setting as a text value with caption, tooltip and description, placed on
 * a page by pageid and ordered by ordreaffichage.
 */
namespace Galvalia.Model
{
    public class retailconfig
    {
        /// <summary>
        /// Key names retailconfigid explicitly as the primary key.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int retailconfigid { get; set; }
        public string libelle { get; set; }
        public string caption { get; set; }
        public string value { get; set; }
        public int typevalueid { get; set; }
        public int pageid { get; set; }
        public string pagelibelle { get; set; }
        public int typeaffichage { get; set; }
        public string tablename { get; set; }
        /// <summary>
        /// tableid is nullable, so a setting need not point at any row of tablename.
        /// </summary>
        public long? tableid { get; set; }
        public string tablelibelle { get; set; }
        public int ordreaffichage { get; set; }
        public string libelletooltip { get; set; }
        public string description { get; set; }


    }
}
