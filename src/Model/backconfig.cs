/*
 * Configuration entry that holds a value with its caption and value type, grouped by page, ordered
 * for display, and optionally linked to another table by name, nullable id and label.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class backconfig
    {
 
        [Key]
        public int backconfigid { get; set; }
        public string libelle { get; set; }
        public string caption { get; set; }
        public string value { get; set; }
        public int typevalueid { get; set; }

        public int pageid { get; set; }
        public string pagelibelle { get; set; }

        public int typeaffichage { get; set; }

        public string tablename { get; set; }
        public long? tableid { get; set; }
        public string tablelibelle { get; set; }

        public int ordreaffichage { get; set; }

        public string libelletooltip { get; set; }

        public string description { get; set; }
    }
}
