/*
 * Plain record of one price value for a product, holding its group, the achatvente marker, a price
 * code and label, two decimal amounts and the date they apply to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class produitprix
    {
        public produitprix()
        {

  
        }
        public long produitprixid { get; set; }
        public string produitprixgroupe { get; set; }
        public long produitid { get; set; }
        public string achatvente { get; set; }
        public string codeprix { get; set; }
        public string libelleprix { get; set; }
        public decimal valeurprix { get; set; }
        public decimal pprix { get; set; }
        public DateTime dateprix { get; set; }


    }
}
