/*
 * Flat read model for transfer request lines. Each row combines the line's quantities, amounts and
 * taxes with the request number, both site names, product prices and codes, size and colour data,
 * the state label and two stock figures. Unlike the detdemandetransfert entity, sites and labels
 * arrive as plain strings instead of navigations, and no property here is NotMapped.
 * DataType(Currency) on the quantities and amounts is display metadata and leaves the stored
 * decimals unchanged.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
   public class detdemandetransfertsview
    {
        public Int64 detdemandetransfertid { get; set; }

        public Int64 demandetransfertid { get; set; }

        public Int64 demandetransfertnumero { get; set; }

        public Int32 siteid { get; set; }
        /// <summary>
        /// site and siterecepteur are strings stored beside their ids, not navigation properties,
        /// so showing them needs no extra load.
        /// </summary>
        public string site { get; set; }
        public Int32 siterecepteurid { get; set; }
        public string siterecepteur { get; set; }
        public Int64 produitid { get; set; }

        public string produitlibelle { get; set; }

        /// <summary>
        /// These four price columns are separate from ht and ttc below, so the two sets can differ
        /// on the same row.
        /// </summary>
        public decimal ttc_vente { get; set; }

        public decimal ht_vente { get; set; }
        public decimal ht_achat { get; set; }
        public decimal ttc_achat { get; set; }

        public string barcode2 { get; set; }

        public string reference { get; set; }
        public string produitcode { get; set; }

        public Int32 taxefamilleid { get; set; }
        [DataType(DataType.Currency)]

        public decimal ht { get; set; }

        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        [DataType(DataType.Currency)]
        public decimal qteenvoi { get; set; }
        [DataType(DataType.Currency)]
        public decimal qterecu { get; set; }
        [DataType(DataType.Currency)]
        public decimal qteecart { get; set; }
      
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
        public decimal vtaxe4 { get; set; }
        [DataType(DataType.Currency)]
        public decimal tva { get; set; }
        [DataType(DataType.Currency)]
        public decimal vtva { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
        [DataType(DataType.Currency)]

        public decimal totalttcnet { get; set; }

        public DateTime date { get; set; }
        public string description { get; set; }

        public decimal largeur { get; set; }

        public decimal longueur { get; set; }

        public decimal surface { get; set; }

        /// <summary>
        /// produit2id is nullable while tailleid and couleurid are plain ints. EF Core cannot
        /// materialize a null from the store into those two.
        /// </summary>
        public Int64? produit2id { get; set; }
        public int tailleid { get; set; }

        public string taillelibelle { get; set; }
        public int couleurid { get; set; }

        public string couleurlibelle { get; set; }

        public string couleurcode { get; set; }
        public int etatdemandetransfertid { get; set; }

        /// <summary>
        /// DefaultValue is metadata only; pointer is false by the bool default until a row sets it.
        /// </summary>
        [DefaultValue(false)]
        public bool pointer { get; set; }
        public int ordre { get; set; }
       
        public int prodid { get; set; }

        public System.DateTime? dlc { get; set; }
        public System.DateTime? dateproduction { get; set; }
        public string lot { get; set; }

        public int produitordree { get; set; }

        /// <summary>
        /// Both stock quantities are mapped here, unlike the NotMapped qtestock of detcticketsview,
        /// so they come straight from the store.
        /// </summary>
        public decimal qtestock { get; set; }
        public decimal qtestockrecep { get; set; }

        public string etatlibelle { get; set; }
    }
}
