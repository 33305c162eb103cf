/*
 * Holds a flat record of a variant code with its parent product id, size and colour labels and
 * barcode, with no logic.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class produitct
    {
     
        public long produitctid { set; get; }
        public string produitctcode { set; get; }
       
        public long produitid { set; get; }
        
        public string taillelibelle { set; get; }
      
        public string couleurlibelle { set; get; }
   
        public string barcode2 { set; get; }


    }
}
