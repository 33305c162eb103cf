/*
 * Describes one column of a masterview: its caption, sizing, font and colour styling, alignment,
 * visibility, order, type, display format, total flag, pinning and editing switches, and tab
 * index. masterviewid links it to its parent view. GetMasterviewdetInfo projects a query to copies
 * of these fields, including the parent masterview reference. typetotalitee is the one property
 * the projection leaves out.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;



namespace Galvalia.Model
{
    public class masterviewdet
    {

        public static IQueryable<masterviewdet> GetMasterviewdetInfo(IQueryable<masterviewdet> query)
        {

            // Copies every property except typetotalitee, so callers reading projected columns
            // always see typetotalitee null.
            return query.Select(x => new masterviewdet
            {
                

                masterviewdetid = x.masterviewdetid,
                masterviewid = x.masterviewid,
                masterview = x.masterview,
                libelle = x.libelle,
                caption = x.caption,
                largeur = x.largeur,
                fontfamily = x.fontfamily,
                fontsize = x.fontsize,
                fontstyle = x.fontstyle,
                fontcolor = x.fontcolor,
                backcolor = x.backcolor,
                visible = x.visible,
                ordree = x.ordree,
                isgras = x.isgras,
                istotal = x.istotal,
                alignementhorizontal = x.alignementhorizontal,
                alignementverticale = x.alignementverticale,
                isfixed = x.isfixed,
                coltype = x.coltype,

                fixedalignement= x.fixedalignement,
                columnSizer= x.columnSizer,

                
                maxlargeur = x.maxlargeur,
                minlargeur = x.minlargeur,
                displayformat= x.displayformat,
                isreadonly= x.isreadonly,
                isfocusable=x.isfocusable,
                gerable =x.gerable,
               tabindex=x.tabindex,



            });




        }

        public int masterviewdetid { get; set; }
        /// <summary>
        /// masterviewid holds the parent key and masterview the parent object; the projection
        /// copies both.
        /// </summary>
        public int masterviewid { get; set; }
        public masterview masterview { get; set; }
        public  string libelle { get; set; }
       
        public string caption { get; set; }
        public int largeur { get; set; }
        
        public string fontfamily { get; set; }
       
        public decimal fontsize { get; set; }
        public string fontstyle { get; set; }
       
        public string fontcolor { get; set; }
       
        public string backcolor { get; set; }
       
        public bool visible { get; set; }
       
        /// <summary>
        /// Copied as stored; nothing here sorts columns by ordree.
        /// </summary>
        public int ordree { get; set; }

        
        public bool isgras { get; set; }
       
        public string alignementhorizontal { get; set; }
       
        public string alignementverticale { get; set; }
       
        public string coltype { get; set; }
       
        public bool istotal { get; set; }
       
        public bool isfixed { get; set; }

        public string fixedalignement { get; set; }
     
        public string displayformat { get; set; }
        public string typetotalitee { get; set; }


        public string columnSizer { get; set; }
        /// <summary>
        /// DefaultValue is metadata only. minlargeur and maxlargeur start at 0 only because that is
        /// the int default.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int minlargeur { get; set; }
       
        [System.ComponentModel.DefaultValue(0)]

        public int maxlargeur { get; set; }
        
        /// <summary>
        /// Although marked true, isreadonly starts false on a new instance, since nothing assigns
        /// it.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool isreadonly { get; set; }

        public bool isfocusable { get; set; }
       
        public bool gerable { get; set; }
       
        public int tabindex { get; set; }

    }
}
