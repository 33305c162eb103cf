/*
 * Defines a flat row with no key attribute, no navigation properties and no logic. It holds
 * product, document, site, party, category, quantity and amount columns side by side, each named
 * with a v prefix.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class getjournalproduit
    {
        /// <summary>
        /// Identifier widths differ: vdetid, vproduitid, vdocid and vdocnumero are long, while the
        /// type, famille, sousfamille and site ids are int.
        /// </summary>
        public long vdetid { get; set; }
        public int vtypeid { get; set; }
        public int vfamilleid { get; set; }
        public int vsousfamilleid { get; set; }
        public long vproduitid { get; set; }
        public int vsiteid { get; set; }
        /// <summary>
        /// Only vtierid, vfrsid and the two category ids are nullable; vsiterecepteurid is not, so
        /// it reads 0 when nothing sets it.
        /// </summary>
        public long? vtierid { get; set; }
        public string vproduitcode { get; set; }
        public string vproduitlibelle { get; set; }
        public DateTime vdate { get; set; }
        public long vdocid { get; set; }
        public string vpiecetype { get; set; }
        public string vdoctype { get; set; }
        public string vcommercial { get; set; }
        public string vdescription { get; set; }
        public string vdoclibelle { get; set; }
        public string vtiers { get; set; }
        public long vdocnumero { get; set; }
        /// <summary>
        /// Quantities and amounts are plain decimals, and nothing here derives vqtediff or the net,
        /// tax and total columns from the other columns, so each one holds whatever value the row
        /// was filled with.
        /// </summary>
        public decimal vqteentree { get; set; }
        public decimal vqtesortie { get; set; }
        public decimal vqtediff { get; set; }
        public decimal vqtetrans { get; set; }
        public decimal vht { get; set; }
        public decimal vttc { get; set; }
        public decimal vtotalht { get; set; }
        public decimal vremise { get; set; }
        public decimal vtotalhtnet { get; set; }
        public decimal vtva { get; set; }
        public decimal vtaxe1 { get; set; }
        public decimal vtaxe2 { get; set; }
        public decimal vtotalttc { get; set; }
        public decimal vtotalttcnet { get; set; }
        public string vfamille { get; set; }
        public string vsousfamille { get; set; }
        public string vtaille { get; set; }
        public string vcouleur { get; set; }
        public string vdocorigin { get; set; }
        public string vsitelibelle { get; set; }
        public int? vcategoryid { get; set; }
        public int? vcategory4id { get; set; }
        public string vcategorylibelle { get; set; }
        public string vcategory4libelle { get; set; }
        public string vreference { get; set; }
        public int vsiterecepteurid { get; set; }
        public string vsiterecepteurlibelle { get; set; }
        public long? vfrsid { get; set; }
        public string vfrslibelle { get; set; }
        public decimal vtotalcoutht { get; set; }
        public decimal vtotalcoutttc { get; set; }
        
    }
    
}
