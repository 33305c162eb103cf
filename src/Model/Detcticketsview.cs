/*
 * Flat read model for ticket detail lines. It joins a sale line's amounts and taxes with product,
 * variant, family, category, unit, employee and ticket header fields into one row shape. Most
 * properties map straight to store columns. The ones marked NotMapped (qtestock, margettc,
 * margeht, detcticketbalanceid, ispromo) are never read from the store and stay at their defaults
 * until other code sets them. The DataType and DefaultValue attributes carry metadata only and
 * change neither storage nor initial values.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
   public class detcticketsview
    {
        public Int64 detcticketid { get; set; }

        public Int64 cticketnumero { get; set; }

        public Int64 cticketid { get; set; }

        public Int64 produitid { get; set; }

        public string produitlibelle { get; set; }

        public string produitdescription { get; set; }

   
        /// <summary>
        /// DataType(Currency) only tells display and scaffolding code to format the value as money.
        /// The decimal itself is stored and compared unchanged.
        /// </summary>
        [DataType(DataType.Currency)]
        
      
        public decimal ht_vente { get; set; }

        [DataType(DataType.Currency)]

       
        public decimal ttc_vente { get; set; }

        public Int32 taxefamilleid { get; set; }

        [DataType(DataType.Currency)]

        public decimal ht { get; set; }

        [DataType(DataType.Currency)]

        public decimal ttc { get; set; }

        [DataType(DataType.Currency)]

        public decimal qte { get; set; }

        public decimal qtereduction { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalht { get; set; }

        [DataType(DataType.Currency)]

        public decimal remise { get; set; }

        [DataType(DataType.Currency)]

        public decimal remise2 { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalhtnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal taxe1 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe1 { get; set; }

        [DataType(DataType.Currency)]

        public decimal taxe2 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe2 { get; set; }
        [DataType(DataType.Currency)]


        public decimal taxe3 { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtaxe3 { get; set; }
        [DataType(DataType.Currency)]


        public decimal taxe4 { get; set; }

        [DataType(DataType.Currency)]


        public decimal tva { get; set; }

        [DataType(DataType.Currency)]

        public decimal vtva { get; set; }

        [DataType(DataType.Currency)]

        public decimal totalttc { get; set; }


        [DataType(DataType.Currency)]

        public decimal totalttcnet { get; set; }



        public decimal qtetrans { get; set; }

        public Int32 siteid { get; set; }
       
        public DateTime date { get; set; }
        public string description { get; set; }

        
        public int ordre { get; set; }
       
        /// <summary>
        /// DefaultValue does not initialize the property. retour starts false only because that is
        /// the bool default, and a loaded row overrides it.
        /// </summary>
        [DefaultValue(false)]
        public bool retour { get; set; }

        /// <summary>
        /// These three ids are nullable, so a row without a value reads as null rather than 0,
        /// unlike the non-nullable produitid above.
        /// </summary>
        public Int64? produit2id { get; set; }
        public Int64? tailleid { get; set; }
        public Int64? couleurid { get; set; }

        public string taillelibelle { get; set; }

        public string couleurlibelle { get; set; }

        public string produitcode { get; set; }

        public string reference { get; set; }
       
        /// <summary>
        /// Because it is NotMapped, qtestock is 0 after every load and must be filled in by the
        /// code that uses the row.
        /// </summary>
        [NotMapped]
        public decimal qtestock { get; set; }

        /// <summary>
        /// As with retour, the attribute is metadata only, so totalfidelite is 0 until a loaded
        /// value or a caller sets it.
        /// </summary>
        [DefaultValue(0)]
        public decimal totalfidelite { get; set; }

        [DataType(DataType.Currency)]
        public decimal puttcnet { get; set; }
        public Int64 clientid { get; set; }

        public DateTime cticketdate { get; set; }

        public Int32 journalcaisseid { get; set; }

        public bool ispack { get; set; }

        public bool isfidelite { get; set; }

        public Int32 familleid { get; set; }


        public Int32 sousfamilleid { get; set; }


        public string famillelibelle { get; set; }


        public string sousfamillelibelle { get; set; }

        /// <summary>
        /// The four category ids are nullable while familleid and sousfamilleid are not, so only
        /// the category ids can hold null from the store.
        /// </summary>
        public int? categoryid { get; set; }
        public int? category2id { get; set; }
        public int? category3id { get; set; }
        public int? category4id { get; set; }
        public string categorylibelle { get; set; }

        public string category2libelle { get; set; }
        public string category3libelle { get; set; }
        public string category4libelle { get; set; }

        public string unitevente { get; set; }

        public string uniteachat { get; set; }

        public string unitestockage { get; set; }

        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public string produitlibelletc { get; set; }
        public decimal qteretour { get; set; }
        public Int64 venteid { get; set; }


        public Int64 detventeid { get; set; }

        /// <summary>
        /// Both margin fields are NotMapped, so a query leaves them at 0 and any margin must be
        /// computed after loading.
        /// </summary>
        [NotMapped]
        public decimal margettc { get; set; }

        [NotMapped]
        public decimal margeht { get; set; }
        public string qtelibelle { get; set; }

        public string employee { get; set; }

        public int employeeid { get; set; }
        public bool retourticket { get; set; }

        /// <summary>
        /// This field is nullable and NotMapped, so it is null after a load until code assigns it.
        /// </summary>
        [NotMapped]
        public int? detcticketbalanceid { get; set; }
       
            public string barcodebalance { get; set; }

        public decimal netapayer { get; set; }

        /// <summary>
        /// NotMapped, so ispromo is false for every loaded row until it is set in memory.
        /// </summary>
        [NotMapped]
        public bool ispromo { get; set; }

    }
}
