/*
 * Flattens one fbl document line into a row for reporting, with the same product, category,
 * family, size, color, price, quantity and total fields as the cticket row. It has no client,
 * employee, return flag, purchase costs or journal fields. There are no methods, so every value
 * comes in already computed.
 */
using System;

namespace Galvalia.Model
{
    public class statdetfblview
    {

        /// <summary>
        /// id is a long key kept apart from documentid and fblnumero.
        /// </summary>
        public long id { get; set; }
        public long fblnumero { get; set; }
        public long documentid { get; set; }
        public System.DateTime datedocument { get; set; }
        public System.DateTime datesaisie { get; set; }
        public System.DateTime date { get; set; }
        /// <summary>
        /// produitid, produit2id and prodid are three separate product ids that the class does not
        /// relate.
        /// </summary>
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public long prodid { get; set; }
        public string libelle { get; set; }
        public string code { get; set; }
        public string produitcode { get; set; }
        public string reference { get; set; }
        public string barcode { get; set; }
        public long? fournisseurid { get; set; }
        public string fournisseurlibelle { get; set; }
        /// <summary>
        /// categoryid and category4id are nullable, while familleid and sousfamilleid are plain
        /// ints that read 0 when unset.
        /// </summary>
        public int? categoryid { get; set; }
        public string categorylibelle { get; set; }
        public int? category4id { get; set; }
        public string category4libelle { get; set; }

        public int familleid { get; set; }
        public string famillelibelle { get; set; }

        public int sousfamilleid { get; set; }
        public string sousfamillelibelle { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }
        public decimal qtestock { get; set; }
        public decimal prixht { get; set; }

        public decimal prixttc { get; set; }
        public decimal qte { get; set; }
        public decimal qtetrans { get; set; }
        public bool isnewrow { get; set; }
        /// <summary>
        /// Totals, discounts and rates are stored values; nothing here derives totalhtnet or
        /// totalttcnet from prices, quantities or remise.
        /// </summary>
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal remise { get; set; }
        public decimal remise2 { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        public decimal tva { get; set; }
        public decimal prixttcnet { get; set; }
        public string sitelibelle { get; set; }
        public int siteid { get; set; }
        public string description { get; set; }
        public int ordre { get; set; }
        public int tailleid { get; set; }
        public int couleurid { get; set; }
        public int typeproduitid { get; set; }
    }
}
