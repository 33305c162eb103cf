/*
 * Defines the famille entity with an optional groupe, an image, ordering, blocking and remise
 * fields, plus webid and libelleweb.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model {
    public class famille {

        public Int32 familleid { get; set; }

        /// <summary>
        /// Required makes validation reject a null or empty value for both labels.
        /// </summary>
        [Required]
        public String famillelibelle { get; set; }
        [Required]
        public String libellecourt { get; set; }
        public String description { get; set; }
        public Int32? groupeid { get; set; }
        public virtual groupe groupe { get; set; }
        public Byte[] image { get; set; }

        /// <summary>
        /// DefaultValue is metadata only. New instances actually hold the C# defaults of 0 and
        /// false.
        /// </summary>
        [DefaultValue(0)]
        public Int32 ordre { get; set; }

        [DefaultValue(false)]
        public Boolean bloque { get; set; }

        /// <summary>
        /// Kept out of the database, so it exists only on the in-memory object.
        /// </summary>
        [NotMapped]
        public Boolean Isselected { get; set; }

        public decimal remise { get; set; }
        public bool remisebloque { get; set; }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        public Boolean hideinweb { get; set; }

        public bool retourbloque { get; set; }

        public Int64 webid { get; set; }
        public string libelleweb { get; set; }
    }
}
